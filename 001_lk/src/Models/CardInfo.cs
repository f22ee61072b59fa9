/*
 * Groups a user name and an unread message count with a list of title-and-text pairs for cards.
 */
using System.Collections.Generic;

namespace lk.Models
{
    public class CardInfo
    {
        public string UserName { get; set; }
        public int UnreadMessagesCount { get; set; }
        public List<CardTextInfo> TextInfo { get; set; }

    }

    public class CardTextInfo
    {
        public string CardTitle { get; set; }
        public string CardText { get; set; }
    }
}
