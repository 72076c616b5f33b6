/*
 * Hosts dialog user controls in its Body panel and creates them by reflection from a Dialog enum
 * value, resolving the type name inside this class's own namespace. Parameterless dialogs are
 * cached in DialogCollection, so each is built and added to Body once and then reused.
 * InsertAnnotation is rebuilt on every request with its constructor arguments and replaces any
 * earlier instance of the same type in Body. The getters other than GetInsertAnnotation record
 * their result in the dialog field, and that field decides which control Show and Close forward
 * to.
 */
using BookUI.WPF;
using NLog;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace BookReader.WPF.Dialog
{
    /// <summary>
    /// Interaction logic for DialogHandler.xaml
    /// </summary>
    public partial class DialogHandler : UserControl, DialogControl
    {
        /// <summary>
        /// Most recently requested cached dialog; while it is null, Show and Close do nothing.
        /// </summary>
        private DialogControl dialog;
        private Dictionary<Dialog, DialogControl> DialogCollection;
        private static Logger logger = LogManager.GetLogger("Book.GEP.Dialog.DialogHandler");
        public DialogHandler()
        {
            InitializeComponent();
            DialogCollection = new Dictionary<Dialog, DialogControl>();
        }

        public EditTopic GetEditTopic()
        {
            dialog = Factory(Dialog.EditTopic);
            return dialog as EditTopic;
        }

        public InsertAnnotation GetInsertAnnotation(int pageindex, int cX, int cY)
        {
             // The result is not stored in dialog, so Show and Close on this handler do not reach
             // the returned control.
             return Factory(Dialog.InsertAnnotation,new object[]{ pageindex,cX,cY}) as InsertAnnotation;
        }

        public ShareResources GetShareResources()
        {
            dialog = Factory(Dialog.ShareResources);
            return dialog as ShareResources;
        }

        public Loading GetLoading()
        {
            dialog = Factory(Dialog.Loading);
            return dialog as Loading;
        }

        private DialogControl Factory(Dialog dialog)
        {
            // A cache hit returns the same instance, so its state carries over between requests.
            if (DialogCollection.ContainsKey(dialog))
            {
                return DialogCollection[dialog];
            }
            try
            {
                // Type.GetType is called with throwOnError and ignoreCase true, so a missing type
                // throws into the catch, which logs it and returns null; for example
                // Dialog.Loading resolves to BookReader.WPF.Dialog.Loading.
                object obj = Activator.CreateInstance(
                    Type.GetType(this.GetType().Namespace + "." + Enum.GetName(typeof(Dialog), dialog), true, true)
                    );
                DialogCollection.Add(dialog, obj as DialogControl);
                Body.Children.Add(obj as UserControl);
                return obj as DialogControl;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return null;
            }
        }

        private DialogControl Factory(Dialog dialog,object[] args)
        {
            try
            {
                Type type = Type.GetType(this.GetType().Namespace + "." + Enum.GetName(typeof(Dialog), dialog), true, true);
                object obj = Activator.CreateInstance(
                    type,args);
                // Removes at most one existing child of exactly the same type before adding the
                // new one; the break also stops enumeration right after the collection is
                // modified.
                foreach (UIElement el in Body.Children)
                {
                    if (el.GetType() == type)
                    {
                        Body.Children.Remove(el);
                        break;
                    }
                }
                Body.Children.Add(obj as UserControl);
                return obj as DialogControl;
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                return null;
            }
        }

        public void Show()
        {
            dialog?.Show();
        }

        public void Close()
        {
            dialog?.Close();
        }

        /// <summary>
        /// Compares the runtime type of the current dialog with the type of b, not identity; both
        /// dialog and b must be non-null.
        /// </summary>
        public static bool operator ==(DialogHandler a, DialogControl b)
        {
            return a.dialog.GetType() == b.GetType();
        }

        public static bool operator !=(DialogHandler a, DialogControl b)
        {
            return a.dialog.GetType() != b.GetType();
        }
    }
}
