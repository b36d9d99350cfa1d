namespace SysFramework.Tools
{
    using System.Windows.Forms;

    /// <summary>
    /// Buttons an alert offers.
    /// </summary>
    public enum Choice
    {
        OK
    }

    /// <summary>
    /// Icons an alert shows.
    /// </summary>
    public enum IconType
    {
        InformationError,
        Error
    }

    /// <summary>
    /// Message boxes shared by the screens.
    /// </summary>
    public static class SysUtil
    {
        /// <summary>
        /// Shows a modal message box with an OK button.
        /// </summary>
        public static void ShowAlert(string p_strTitle, string p_strMessage, Choice p_objChoice, IconType p_objIcon)
        {
            MessageBoxIcon objIcon = (p_objIcon == IconType.Error) ? MessageBoxIcon.Error : MessageBoxIcon.Information;
            MessageBox.Show(p_strMessage, p_strTitle, MessageBoxButtons.OK, objIcon);
        }
    }
}
