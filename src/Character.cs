/// <summary>
/// Darwin through Curie take 0 to 14; Undefined is -1 and Vinci is 30.
/// </summary>
public enum Character

{
	Darwin,
	Churchill,
	Coubertin,
	Franklin,
	Verne,
	Grylls,
	Galilei,
	Lee,
	Einstein,
	Bohr,
	Victoria,
	Earhart,
	Hepburn,
	Serena,
	Curie,
	Undefined = -1,

	Vinci = 30
}
