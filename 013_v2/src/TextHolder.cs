/// <summary>
/// Mutable wrapper holding one string, read and replaced through Value.
/// </summary>
internal class TextHolder
{
    private string m_value;

    public string Value
    {
        get => m_value;
        set => m_value = value;
    }

    public TextHolder(string value)
    {
        m_value = value;
    }
}
