namespace Sage.Messaging
{
  /// <summary>
  /// Delivers each message sent on it to the board's listeners.
  /// </summary>
  public class MessageBoard : IMessageBoard
  {
    public event MessageHandler MessagePosted;

    public void SendMessage(string xml, object sender)
    {
      MessagePosted?.Invoke(xml, sender);
    }
  }
}
