namespace ElveNo
{
    /// <summary>
    /// Dialog for building a custom nation, opened from the new-game settings.
    /// </summary>
    public class ANationBuilderDialog : ADialogBase
    {
        public void OpenDialog()
        {
            OpenDialog(null, 0.0f);
        }
    }
}
