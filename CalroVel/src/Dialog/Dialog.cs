namespace CalroVel.Dialog
{
    /// <summary>
    /// Dialogs DialogHandler creates; each name is a class of this namespace.
    /// </summary>
    public enum Dialog { ShareArea, ExportBook, ReportDialog, StudentDelDialog }
}
