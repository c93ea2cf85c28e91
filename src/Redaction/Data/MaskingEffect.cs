namespace Telvonex.MediaEngine.Redaction.Data
{
    /// <summary>
    /// How a redacted area is masked.
    /// </summary>
    public enum MaskingEffect
    {
        None,
        Blur,
        Pixelate,
        Solid
    }
}
