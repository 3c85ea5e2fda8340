/// <summary>
/// Mutable wrapper for one string, set at construction and replaceable through Text.
/// </summary>
internal class TextHolder
{
	private string text;

	public string Text
	{
		get
		{
			return this.text;
		}
		set
		{
			this.text = value;
		}
	}

	public TextHolder(string text)
	{
		this.text = text;
	}
}
