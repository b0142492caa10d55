/*
 * Pairs a result code with a list of company accounts, both set by the constructor and publicly
 * settable afterwards.
 */
using System.Collections.Generic;

namespace DorneNor.Shared
{
    public class AppCompanyAccountsResponse
    {
        public ResultCode resultCode { get; set; }
        public List<CompanyAccount> companyAccounts { get; set; }

        public AppCompanyAccountsResponse(ResultCode resultCode, List<CompanyAccount> companyAccounts)
        {
            this.resultCode = resultCode;
            this.companyAccounts = companyAccounts;
        }
    }
}
