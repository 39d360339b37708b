namespace Utilities
{
    /// <summary>
    /// Texts of the status names and "Error_0xNNNN" codes that the sync history shows.
    /// </summary>
    public class ErrorCodes
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal ErrorCodes()
        {
        }

        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("Utilities.ErrorCodes", typeof(ErrorCodes).Assembly);
                }
                return resourceMan;
            }
        }
    }
}
