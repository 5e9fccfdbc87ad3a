/*
 * Drives one row of the skills list. It shows a skill's icon, name and description, plus a bar
 * filled to progress out of maxProgress, and shows or hides buttons according to one of four
 * states. SkillsLogicHandler calls Init once after spawning the row. On each refresh it calls
 * SetProgress and then one state setter. SetProgress must have run before Plus or Minus, because
 * it is what fetches the fill image those two update. Plus and Minus change the shown progress by
 * one pending point and report it to the handler, while Explore and Confirm only pass the skill
 * index on to it.
 */
using Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SkillPanel : MonoBehaviour {
    
    [SerializeField] private float progressSize = 70f;
    [SerializeField] private Image skillIcon;
    [SerializeField] private Text skillName;
    [SerializeField] private Text skillDescription;
    [SerializeField] private TextMeshProUGUI skillAdditionalDescription;
    [SerializeField] private GameObject progressBar;
    /// <summary>
    /// Indexed by skill index in Init, so it needs an entry for every index the handler passes.
    /// </summary>
    [SerializeField] private Sprite[] skillIcons;
    [SerializeField] private GameObject okButton;
    [SerializeField] private GameObject plusButton;
    [SerializeField] private GameObject minusButton;
    [SerializeField] private GameObject exploreButton;
    [SerializeField] private TextMeshProUGUI explorePrice;
    /// <summary>
    /// The bar shows skillProgress / maxProgress, so progress 3 fills 0.3 of it. It is also the cap
    /// at which the plus button stays hidden.
    /// </summary>
    private int maxProgress = 10;
    /// <summary>
    /// Kept so ActivatePlus can restore the plus button only while the panel is in the Available
    /// state.
    /// </summary>
    private SkillPanelState _state;
    /// <summary>
    /// Explore and Unavailable overwrite the description label, so Available and Learn restore the
    /// text from this copy.
    /// </summary>
    private string _skillDescriptionText;
    private int skillIndex;
    /// <summary>
    /// A local copy that Plus and Minus change before the server answers. The next SetProgress
    /// replaces it with the stored value.
    /// </summary>
    private int skillProgress;

    private Image progressValue;
    private SkillsLogicHandler slh;

    private enum SkillPanelState {
        Available, Explore, Learn, Unavailable
    }

    /// <summary>
    /// Sets the content that never changes for this row. Only indices 4 to 7 get an explore price
    /// written here.
    /// </summary>
    public void Init(int index, string name, string description, SkillsLogicHandler slh) {
        this.slh = slh;
        skillIndex = index;
        skillIcon.sprite = skillIcons[index];
        skillName.text = name;
        _skillDescriptionText = description;
        skillDescription.text = description;
        skillAdditionalDescription.text = string.Empty;
        SetExplorePrice(index);
    }

    public void SetProgress(int progress) {
        skillProgress = progress;
        // The fill image is the first child of progressBar, looked up again on every call.
        progressValue = progressBar.transform.GetChild(0).gameObject.GetComponent<Image>();
        progressValue.fillAmount = (float) skillProgress / maxProgress;
    }

    public void SetAvailableState() {
        DeactivateAllButtons();
        skillIcon.color = new Color(1f, 1f, 1f, 1f);
        skillDescription.text = _skillDescriptionText;
        skillAdditionalDescription.text = string.Empty;
        // With 10 of 10 points the plus button is not shown.
        if (skillProgress < maxProgress)
            plusButton.SetActive(true);
        _state = SkillPanelState.Available;
    }

    public void SetExploreState() {
        DeactivateAllButtons();
        skillIcon.color = new Color(1f, 1f, 1f, 1f);
        skillDescription.text = string.Empty;
        skillAdditionalDescription.text = string.Empty;
        exploreButton.SetActive(true);
        _state = SkillPanelState.Explore;
    }

    /// <summary>
    /// Shows no button. The extra line is the localized prefix followed by how many more points
    /// must be spent, such as the prefix and then 3.
    /// </summary>
    public void SetLearnState(int numberOfSkillsToLearn) {
        DeactivateAllButtons();
        skillIcon.color = new Color(1f, 1f, 1f, 1f);
        skillDescription.text = _skillDescriptionText;
        skillAdditionalDescription.text = LocalizationManager.Instance.GetLocalizedValue("learnSkills") + " " + numberOfSkillsToLearn;
        _state = SkillPanelState.Learn;
    }

    public void SetUnavailableState(int availableAtLevel, string prevSkillName) {
        DeactivateAllButtons();
        // The icon is drawn at half brightness to mark it as locked.
        skillIcon.color = new Color(0.5f, 0.5f, 0.5f, 1f);
        // The localized format string gets the unlock level as its first argument and the previous
        // skill's name as its second.
        skillDescription.text = string.Format(LocalizationManager.Instance.GetLocalizedValue("skillUnavailable"), availableAtLevel, prevSkillName);
        skillAdditionalDescription.text = string.Empty;
        _state = SkillPanelState.Unavailable;
    }

    /// <summary>
    /// Allows one pending point. It swaps plus for minus and OK, so a second press is impossible
    /// until Minus, and the handler then hides plus on every other row.
    /// </summary>
    public void Plus() {
        MusicManager.Instance.Click();
        plusButton.SetActive(false);
        minusButton.SetActive(true);
        okButton.SetActive(true);
        skillProgress++;
        progressValue.fillAmount = (float) skillProgress / maxProgress;
        slh.SomePlusButtonPressed(skillIndex);
    }

    /// <summary>
    /// Undoes Plus exactly, and lets the handler restore the plus button on the other rows.
    /// </summary>
    public void Minus() {
        MusicManager.Instance.Click();
        minusButton.SetActive(false);
        okButton.SetActive(false);
        plusButton.SetActive(true);
        skillProgress--;
        progressValue.fillAmount = (float) skillProgress / maxProgress;
        slh.SomeMinusButtonPressed(skillIndex);
    }

    public void Explore() {
        MusicManager.Instance.Click();
        slh.SomeExploreButtonPressed(skillIndex);
    }

    /// <summary>
    /// Leaves progress untouched. The handler's server reply later redraws every row through
    /// SetProgress.
    /// </summary>
    public void Confirm() {
        MusicManager.Instance.Click();
        slh.SomeConfirmButtonPressed(skillIndex);
    }

    public void DeactivatePlus() {
        plusButton.SetActive(false);
    }

    /// <summary>
    /// Uses the same guard as SetAvailableState, so locked, unexplored or full rows never regain
    /// the plus button.
    /// </summary>
    public void ActivatePlus() {
        if (_state == SkillPanelState.Available && skillProgress < maxProgress)
            plusButton.SetActive(true);
    }

    public int GetIndex() {
        return skillIndex;
    }

    private void DeactivateAllButtons() {
        okButton.SetActive(false);
        minusButton.SetActive(false);
        plusButton.SetActive(false);
        exploreButton.SetActive(false);
    }

    /// <summary>
    /// Indices 0 to 3 have no case and keep the prefab's price text. The handler never puts those
    /// rows into the Explore state.
    /// </summary>
    private void SetExplorePrice(int sIndex) {
        switch (sIndex) {
            case 4: explorePrice.text = AdditionalNumbersInfo.AdditionalPrices.ExploreFury.ToString(); break;
            case 5: explorePrice.text = AdditionalNumbersInfo.AdditionalPrices.ExploreRationalism.ToString(); break;
            case 6: explorePrice.text = AdditionalNumbersInfo.AdditionalPrices.ExploreGuile.ToString(); break;
            case 7: explorePrice.text = AdditionalNumbersInfo.AdditionalPrices.ExploreNarcissism.ToString(); break;
        }
    }
}
