namespace GarroVik
{
	/// <summary>
	/// The keys of the call-state message from the phone (AirCallState); each value is the key's
	/// name after "Msg_Json_".
	/// </summary>
	public static class AirConstant
	{
		// "-1" marks an id that is not known, as AirMsgBase does for From and PType.
		public const string DefaultCallContactId = "-1";

		public const string Msg_Json_numbers = "numbers";
		public const string Msg_Json_nm = "nm";
		public const string Msg_Json_state = "state";
		public const string Msg_Json_count = "count";
		public const string Msg_Json_dur = "dur";
		public const string Msg_Json_call_dt = "call_dt";
		public const string Msg_Json_c = "c";
		public const string Msg_Json_call_ctt = "call_ctt";
		public const string Msg_Json_contactId = "contactId";
		public const string Msg_Json_displayname = "displayname";
		public const string Msg_Json_first = "first";
		public const string Msg_Json_nickname = "nickname";
		public const string Msg_Json_org = "org";
		public const string Msg_Json_orgName = "orgName";
		public const string Msg_Json_depart = "depart";
		public const string Msg_Json_title = "title";
		public const string Msg_Json_address = "address";
		public const string Msg_Json_label = "label";
		public const string Msg_Json_add = "add";
		public const string Msg_Json_contactPhoto = "contactPhoto";
		public const string Msg_Json_group = "group";
		public const string Msg_Json_groupId = "groupId";
		public const string Msg_Json_phone = "phone";
	}
}
