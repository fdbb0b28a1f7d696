/*
 * Carries the command, reply code, XML data, message, serial and an extra value for GameData
 * events.
 */
namespace Data
{
    using System.Xml.Linq;

    public class GameEventArgs
    {
        public GameCmd cmd;
        public string code;
        public XElement data;
        public object extraData;
        public string message;
        public string serialNo;
    }
}
