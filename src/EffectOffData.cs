/// <summary>
/// When to stop one card effect: id 0 or 1, at game time time.
/// </summary>
public class EffectOffData
{
    public byte id;
    public float time;
}
