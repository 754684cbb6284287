namespace Sage.Messaging
{
  public interface IMessageTypeDescriptor
  {
    string ExtendedXml { get; set; }
    string Xml { get; }
  }
}
