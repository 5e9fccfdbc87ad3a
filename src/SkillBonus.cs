/// <summary>
/// Skill-up bonus naming a skill index, its increase, and a timer end that SkillBooster reads in
/// milliseconds.
/// </summary>
public class SkillBonus : Bonus
{
    public SkillBonus(int id, int skill, int increase, double timerEnd) : base(id, BonusTypes.SkillUp)
    {
        Skill = skill;
        Increase = increase;
        TimerEnd = timerEnd;
    }

    public int Skill { get; set; }
    public int Increase { get; set; }
    public double TimerEnd { get; set; }
}
