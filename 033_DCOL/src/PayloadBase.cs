/// <summary>
/// Base of the payloads a <see cref="FrameDecoder.StandardFrame"/> carries after its samples.
/// </summary>
internal abstract class PayloadBase
{
}
