/*
 * Declares the dialog kinds as an enum and a contract with parameterless Show and Close.
 */
namespace BookReader.WPF.Dialog
{
    public enum Dialog { EditTopic, InsertAnnotation, ShareResources, AddQuestion, Loading, QuestionDetail }
    public interface DialogControl
    {
        void Show();
        void Close();
    }
}
