// Stand-in for WPF's System.Windows.MessageBox (PresentationFramework), which Mono does not have:
// it hands on to the Windows Forms message box.
namespace System.Windows
{
    public static class MessageBox
    {
        public static Forms.DialogResult Show(string text, string caption)
        {
            return Forms.MessageBox.Show(text, caption);
        }
    }
}
