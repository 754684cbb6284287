using System.Security;

namespace Sage.Messaging
{
  /// <summary>
  /// A message of one type: a Message element naming the type and holding the extended XML.
  /// </summary>
  public class MessageTypeDescriptor : IMessageTypeDescriptor
  {
    private readonly string _messageType;

    public MessageTypeDescriptor(string messageType)
    {
      _messageType = messageType;
    }

    public string ExtendedXml { get; set; }

    public string Xml
    {
      get { return "<Message Type=\"" + SecurityElement.Escape(_messageType) + "\">" + ExtendedXml + "</Message>"; }
    }
  }
}
