/// <summary>
/// The muffin and damage types shared by the muffins, the targets and the damage event.
/// </summary>
public static class Enums
{
    public enum MuffinTypes
    {
        Plain,
        BlueBerry,
        Cherry,
        Banana,
        Burnt
    }

    public enum DamageTypes
    {
        Normal,
        BlueBerry,
        MiniBlueBerry,
        Cherry,
        Banana
    }
}
