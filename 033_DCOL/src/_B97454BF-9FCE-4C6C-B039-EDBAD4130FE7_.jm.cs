/// <summary>
/// FNV-1a over UTF-16 code units; null hashes to 0, an empty string to the offset basis.
/// </summary>
internal sealed class Fnv1aHasher
{
	internal static uint ComputeHash(string value)
	{
		uint hash = 0U;
		if (value != null)
		{
			// The offset basis 2166136261 written as a signed int.
			int offsetBasis = -2128831035;
			hash = (uint)offsetBasis;
			int i = 0;
			while (i < value.Length)
			{
				hash = (value[i] ^ hash) * 16777619U;
				i++;
			}
		}
		return hash;
	}
}
