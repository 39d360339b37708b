namespace BraneVio
{
	partial class BraneVioWinService
	{
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			this.ServiceName = "BraneVio";
		}
	}
}
