namespace EvreLin
{
    /// <summary>
    /// Result codes of the phone-side conversions (PimConverter), in the same number space as
    /// CGooglePimSync's codes, where 0 is success.
    /// </summary>
    public class OMAErrorCode
    {
        public const int SYNCML_DM_SUCCESS = 0;
        public const int SYNCML_DM_FAIL = 1;
    }
}
