/*
 * Label item carrying a backup key string, which starts empty and ignores null assignments.
 */
namespace GarroVik
{
	public class BackupItem : LabelItem
	{
		public BackupItem()
		{
			this.keyBackup = "";
		}

		public string KeyBackup
		{
			get
			{
				return this.keyBackup;
			}
			set
			{
				if (value != null)
				{
					this.keyBackup = value;
				}
			}
		}

		private string keyBackup;
	}
}
