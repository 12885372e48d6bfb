namespace ElveNo
{
    /// <summary>
    /// Called when dialog is closed with a non-null dialog result
    /// </summary>
    public delegate void DialogCloseDelegate(string payload, ADialogBase fromDialog);
}
