using System.Xml.Serialization;

namespace NorviLia
{
}
