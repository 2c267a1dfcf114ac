namespace NorviLia
{
    /// <summary>
    /// List mode of ECUserManager.GetSecuritylevelList: 1 = GETRECORDMODE_NOMAL, which hides the
    /// reserved Administrators level.
    /// </summary>
    public class IP_Securitylevel
    {
        public const int EQAL_TYPE = ECUserManager.GETRECORDMODE_NOMAL;
    }
}
