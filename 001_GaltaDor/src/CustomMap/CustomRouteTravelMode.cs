/*
 * Three travel modes to pick from: driving, walking, or any.
 */
namespace GaltaDor.CustomMap
{
    public enum CustomRouteTravelMode
    {
        Driving,
        Walking,
        Any
    }
}
