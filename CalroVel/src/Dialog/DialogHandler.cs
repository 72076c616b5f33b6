using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using BookReader.WPF.Dialog;

namespace CalroVel.Dialog
{
    /// <summary>
    /// DialogHandler.xaml 的交互逻辑
    /// </summary>
    public partial class DialogHandler : UserControl, DialogControl
    {
        private DialogControl dialog;
        /// <summary>
        /// One instance per Dialog value, created on first request and reused afterwards (a
        /// Window until it closes).
        /// </summary>
        private Dictionary<Dialog, DialogControl> DialogCollection;
        public DialogHandler()
        {
            InitializeComponent();
            DialogCollection = new Dictionary<Dialog, DialogControl>();
        }
        public ShareArea GetShareArea()
        {
            // Each getter also makes that dialog the current target of Show and Close.
            dialog = Factory(Dialog.ShareArea);
            return dialog as ShareArea;
        }

        public ExportBook GetExportBook()
        {
            dialog = Factory(Dialog.ExportBook);
            return dialog as ExportBook;
        }

        public ReportDialog GetReportDialog()
        {
            dialog = Factory(Dialog.ReportDialog);
            return dialog as ReportDialog;
        }

        public StudentDelDialog GetStudentDelDialog()
        {
            dialog = Factory(Dialog.StudentDelDialog);
            return dialog as StudentDelDialog;
        }

        private DialogControl Factory(Dialog dialog)
        {
            if (DialogCollection.ContainsKey(dialog))
            {
                return DialogCollection[dialog];
            }
            // The class is found by name, so every Dialog enum name must match a class in this
            // namespace; the lookup ignores case and throws when none is found.
            var result = Activator.CreateInstance(Type.GetType(GetType().Namespace + "." + Enum.GetName(typeof(Dialog), dialog), true, true));
            DialogCollection.Add(dialog, result as DialogControl);
            // A Window (ShareArea) stays out of Body; once closed it cannot be shown again, so
            // closing drops it and the next request builds a new one.
            if (result is Window window)
            {
                window.Closed += (sender, e) => DialogCollection.Remove(dialog);
            }
            else
            {
                Body.Children.Add(result as UserControl);
            }
            return result as DialogControl;
        }

        public void Show()
        {
            // A Window (ShareArea) is shown modally, as its host does, since it sets DialogResult.
            if (dialog is Window window)
            {
                window.ShowDialog();
                return;
            }
            dialog?.Show();
        }

        public void Close()
        {
            dialog?.Close();
        }

        /// <summary>
        /// Compares the current dialog's type with b; it throws when no getter has run yet or when
        /// either side is null.
        /// </summary>
        public static bool operator ==(DialogHandler a,DialogControl b)
        {
            return a.dialog.GetType() == b.GetType();
        }
        public static bool operator !=(DialogHandler a, DialogControl b)
        {
            return a.dialog.GetType() != b.GetType();
        }
      
    }
}
