// Stands in for System.Windows.Forms.MessageBox: the text goes to standard error instead of a
// dialog box.

namespace System.Windows.Forms
{
    public static class MessageBox
    {
        public static void Show(string text)
        {
            Console.Error.WriteLine(text);
        }
    }
}
