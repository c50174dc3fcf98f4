/*
 * Plain invitation data holders whose snake_case property names have no mapping attributes, so any
 * name-based serializer uses them as keys unchanged.
 */
namespace Elrenex.Service.Profile {
	public class InvitedBulkItem {
		public string receiver_id { get; set; }
		public string invitation_id { get; set; }
	}

	public class CheckInvitedData {
		public string receiver_id { get; set; }
		public string sender_id { get; set; }
		public string invitation_id { get; set; }
	}
	
	public class CancelInviteData {
		public string message { get; set; }
	}
}
