/*
 * Declares the scan return codes, the mailbox kinds, and plain records that hold mailbox identity
 * and scanned-mailbox timestamps.
 */
namespace hookE15Store
{
	public enum ScanRetCode
	{
		ScanRet_On_Init = 0,
		ScanRet_On_UI_Demand,
		ScanRet_On_Time_UsedUP,
	}

	public enum MailboxType
	{
		mailbox = 1,
		publicFolder,
	}

	public struct MailboxInfo
	{
		public string name;
		public MailboxType type;
		public string dbName;
		public string mailboxGuid;
		public long tTimeStamp;
	}

    public struct ScannedMailBoxInfo
    {
        public string mailBoxGuid;
        public long tTimeStamp;
    }
}
