namespace rallalia.AppUpdater
{
	public class UpdateStatus
	{
		public bool Success { get; set; }
		public string Message { get; set; }
		public bool IsUpdating { get; set; }
	}
}
