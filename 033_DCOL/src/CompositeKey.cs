using System;

/// <summary>
/// A key made of six values, whose hash code combines all six.
/// </summary>
internal struct CompositeKey<T1, T2, T3, T4, T5, T6>
{
    private readonly T1 item1;
    private readonly T2 item2;
    private readonly T3 item3;
    private readonly T4 item4;
    private readonly T5 item5;
    private readonly T6 item6;

    public CompositeKey(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5, T6 item6)
    {
        this.item1 = item1;
        this.item2 = item2;
        this.item3 = item3;
        this.item4 = item4;
        this.item5 = item5;
        this.item6 = item6;
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(item1, item2, item3, item4, item5, item6);
    }
}
