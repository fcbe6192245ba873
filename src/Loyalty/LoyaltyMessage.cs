/*
 * Message sent to a loyalty member, with its subject and text in base and alternate forms, read
 * and creation dates, an action and optional response settings. The two getters build Translatable
 * objects from the base and alternate pair only, with no translation collection. The read date is
 * nullable, while the creation date always holds a value.
 */
using System;
using System.Collections;
using Calrevel.Web.Language;

namespace Calrevel.Connect.Loyalty
{
    public class LoyaltyMessage
    {
        public int MessageId { get; set; }
        public int RecognitionId { get; set; }
        public string MessageSubject { get; set; }
        public string MessageSubjectAlt { get; set; }
        public string MessageText { get; set; }
        public string MessageTextAlt { get; set; }
        public DateTime? MessageReadDate { get; set; }
        public DateTime MessageCreationDate { get; set; }
        public string MessageAction { get; set; }
        public string MessageActionArg { get; set; }
        public bool ResponseRequired { get; set; }
        public string ResponseDataType { get; set; }
        /// <summary>
        /// An untyped ArrayList, so readers have to cast each option to its element type.
        /// </summary>
        public ArrayList ResponseOptionList { get; set; }

        public Translatable GetMessageSubject()
        {
            // A new object is built on each call, so later edits to the subject show up on the
            // next call.
            return new Translatable(MessageSubject, MessageSubjectAlt);
        }

        public Translatable GetMessageText()
        {
            return new Translatable(MessageText, MessageTextAlt);
        }
    }
}
