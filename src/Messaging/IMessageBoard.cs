namespace Sage.Messaging
{
  public delegate void MessageHandler(string xml, object sender);

  public interface IMessageBoard
  {
    event MessageHandler MessagePosted;

    void SendMessage(string xml, object sender);
  }
}
