/*
 * Holds one clan message with its id, type, sender, clan, text, sent time and expiry time.
 */
using Newtonsoft.Json;
using System;

#region

#endregion

namespace BelroTo.Common.Battlegrounds.Dto
{
    public class ClanMessageDto
    {
        public Int64 Id { get; set; }
        public ClanMessageType MessageType { get; set; }
        public Int64 SenderId { get; set; }
        public Int64 ClanId { get; set; }
        /// <summary>
        /// Text, SentTime and ExpiryTime are virtual and can be overridden in a subclass; the id
        /// and type members cannot.
        /// </summary>
        public virtual String Text { get; set; }

        public virtual DateTime SentTime { get; set; }

        public virtual DateTime ExpiryTime { get; set; }
    }
}
