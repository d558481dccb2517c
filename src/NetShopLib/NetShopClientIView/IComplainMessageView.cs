using System;
using NetShopClientDTO;

namespace NetShopClientIView
{
    /// <summary>
    /// The messages of a complaint, with a new message.
    /// </summary>
    public interface IComplainMessageView
    {
        void AfterCommit(Exception ex, bool suc);
        void AfterLoad(ComplainMessageDTO dto);
    }
}
