/// <summary>
/// Starting angle in radians, collision radius and spin multiplier for RegisterObject.
/// </summary>
public class OrbitalInitializer
{
    public float DistanceAlongCircumference { get; set; }
    public float ObjectRadius { get; set; }
    public float SpinSpeed { get; set; }
}
