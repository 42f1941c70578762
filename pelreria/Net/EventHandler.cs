/*
 * Delegate and argument type for events that carry one message string.
 */
namespace pelreria.Net {
    public delegate void StringEventHandler(object sender, StringEventArgs e);

    public class StringEventArgs : System.EventArgs {
        public string Message { get; set; }
    }
}
