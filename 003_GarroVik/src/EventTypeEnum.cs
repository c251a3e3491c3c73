namespace GarroVik
{
	/// <summary>
	/// 携带事件类型
	/// </summary>
	public enum EventTypeEnum
	{
		/// <summary>
		/// 控件内文字变化
		/// </summary>
		DidChange,
		/// <summary>
		/// DidChange is 0, so it is the default event type, not None.
		/// </summary>
		KeyDown,
		MouseDown,
		None,
		EndEditing,
		KeyUp,
		TextStorageActivated
	}
}
