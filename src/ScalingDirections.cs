/// <summary>
/// Three scaling directions: up, down, or back, numbered 0 to 2 in order.
/// </summary>
public enum ScalingDirections
{
	Up, 
	Down,
	Back
}
