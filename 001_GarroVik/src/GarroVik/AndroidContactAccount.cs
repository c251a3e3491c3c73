/*
 * Pairs an account name and account type in public fields, set by the constructor but reassignable
 * later.
 */
using System;

namespace GarroVik
{
    public class AndroidContactAccount
    {
        public String AccountName;
        public String AccountType;

        public AndroidContactAccount(String strAccountName, String strAccountType)
        {
            AccountName = strAccountName;
            AccountType = strAccountType;
        }
    }
}
