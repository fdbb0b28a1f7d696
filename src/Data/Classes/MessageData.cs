/*
 * Holds one chat or system message read from XML and turns it into a display line on demand.
 * ParseNode fills the fields one child element at a time. It masks forbidden text in the body and
 * maps the Recver string to a RecverType channel, and RecverString maps that channel back to a
 * string. The msg property calls GenerateMsg on every read, so translation and the "You"
 * substitution use the current language and current role at read time rather than at parse time.
 * For the same reason, the order in which Type and Recver arrive in the XML does not matter.
 */
using System;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Data.Classes
{
    /// <summary>
    /// 消息数据
    /// </summary>
    public class MessageData : DataBase
    {
        // 类型
        public MessageType Type;
        // 消息类容
        public string Data;
        // 发送者
        public int SendID;
        public string Sender;
        public int SendClass;
        // 接收者
        public int RecverID;
        public string Recver;
        /// <summary>
        /// Stays Unknow unless a Recver element is parsed, because it is derived from Recver and
        /// not read from XML directly.
        /// </summary>
        public RecverType recverType;

        public enum MessageType
        {
            Chat,
            SYS,
            Notice,
            Prize,
            Hint,
        }

        public enum RecverType
        {
            Unknow,
            Race,
            World,
            Guild,
            Whisper,
        }

        public MessageData() : base() { }
        public MessageData(XElement xml) : base(xml) { }

        /// <summary>
        /// Rebuilt on each access and never cached, so every read translates the text again.
        /// </summary>
        public string msg
        {
            get
            {
                return GenerateMsg();
            }
        }

        public override void ParseNode(System.Xml.Linq.XElement xml)
        {
            switch (xml.Name.ToString())
            {
                case "Type":
                    try
                    {
                        // A missing or unrecognised type name is swallowed, which leaves Type at
                        // its previous value (Chat on a fresh object).
                        Type = (MessageType)Enum.Parse(typeof(MessageType), xml.StringValue());
                    }
                    catch (Exception)
                    {
                    }
                    break;
                case "Data":
                    Data = xml.StringValue().ToNormal();
                    // Masking happens at parse time, so Data stores the masked text and the
                    // translation in GenerateMsg works on it; when ForbidChar is null the text is
                    // kept as read.
                    if (GameData.gameData.envData.Params.ForbidChar != null)
                    {
                        Data = GameData.gameData.envData.Params.ForbidChar.Replace(Data, "*");
                    }
                    break;
                case "SendID":
                    SendID = xml.Int32Value();
                    break;
                case "Sender":
                    Sender = xml.StringValue();
                    break;
                case "SendClass":
                    SendClass = xml.Int32Value();
                    break;
                case "RecverID":
                    RecverID = xml.Int32Value();
                    break;
                case "Recver":
                    Recver = xml.StringValue();
                    // Channel tokens are matched exactly and case-sensitively: "/World" gives
                    // World, while any other value, such as a player name, is treated as a whisper
                    // target.
                    switch (Recver)
                    {
                        case "/Class":
                            recverType = RecverType.Race;
                            break;
                        case "/World":
                            recverType = RecverType.World;
                            break;
                        case "/Guild":
                            recverType = RecverType.Guild;
                            break;
                        default:
                            recverType = RecverType.Whisper;
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Reverses the mapping in ParseNode: channel types give their fixed tokens, while Whisper
        /// and Unknow return the raw Recver, which is null if no Recver element was parsed.
        /// </summary>
        public string RecverString
        {
            get
            {
                switch (recverType)
                {
                    case RecverType.Guild:
                        return "/Guild";
                    case RecverType.Race:
                        return "/Class";
                    case RecverType.World:
                        return "/World";
                    default:
                        return Recver;
                }
            }
        }

        /// <summary>
        /// 生成聊天信息
        /// </summary>
        private string GenerateMsg()
        {
            string result = string.Empty;
            string chatMsg = this.Data;
            // Translation is skipped while no target language is set.
            if (!string.IsNullOrEmpty(Translate.toLang))
            {
                chatMsg = Translate.GetTranslate(chatMsg);
            }

            // Only SYS, Hint and Chat produce text; Notice and Prize match no case and return an
            // empty string.
            switch (this.Type)
            {
                case MessageType.SYS:
                    result = string.Format("[System]: {0}", chatMsg);
                    break;
                case MessageType.Hint:
                    result = string.Format("[Hint]: {0}", chatMsg);
                    break;
                case MessageType.Chat:
                    // A Chat whose recverType is still Unknow matches no case here and also yields
                    // an empty string.
                    switch (recverType)
                    {
                        case RecverType.Race:
                            // The Race channel is labelled with the sender's class name from
                            // ClassToName instead of a fixed word.
                            result = string.Format("[{0}]{1}: {2}", this.SendClass.ClassToName(), this.Sender, chatMsg);
                            break;
                        case RecverType.World:
                            result = string.Format("[World]{0}: {1}", this.Sender, chatMsg);
                            break;
                        case RecverType.Guild:
                            result = string.Format("[Guild]{0}: {1}", this.Sender, chatMsg);
                            break;
                        case RecverType.Whisper:
                            // Either side becomes "You" when its ID equals the current role's ID.
                            // For example, SendID equal to RoleID, Recver "X" and text "hi" give
                            // "[Whisper]You whisper to X: hi".
                            string send = this.SendID == GameData.gameData.userData.RoleID ? "You" : this.Sender;
                            string recv = this.RecverID == GameData.gameData.userData.RoleID ? "You" : this.Recver;
                            result = string.Format("[Whisper]{0} whisper to {1}: {2}", send, recv, chatMsg);
                            break;
                    }
                    break;
            }
            return result;
        }



    }
}
