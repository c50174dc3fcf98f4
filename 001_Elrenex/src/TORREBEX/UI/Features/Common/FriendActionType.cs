/*
 * Actions offered on a user entry; values are implicit, so inserting a member renumbers every
 * later one.
 */
using UnityEngine;

namespace TORREBEX.UI.Features.Common
{
    public enum FriendActionType
    {
        Join,
        Chat,
        Details,

        // for non-friend
        AddFriend,
        UnFriend,
        
        Cancel,
        Reject,
        Accept,
        
        Block,
        UnBlock,
        
        Follow,
        Unfollow
    }
    
}
