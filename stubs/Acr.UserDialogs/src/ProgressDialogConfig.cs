// Stands in for Acr.UserDialogs' ProgressDialogConfig, MaskType and ProgressDialogStyle.
namespace Acr.UserDialogs
{
    /// <summary>
    /// Only three of the library's settings are kept, and a new config's MaskType is None here,
    /// whereas the library's constructor fills in its default mask.
    /// </summary>
    public class ProgressDialogConfig
    {
        public string Title { get; set; }

        public MaskType MaskType { get; set; }

        public ProgressDialogStyle AndroidStyle { get; set; }
    }

    public enum MaskType
    {
        None,
        Clear,
        Black,
    }

    public enum ProgressDialogStyle
    {
        Horizontal,
    }
}
