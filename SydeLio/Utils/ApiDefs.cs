/*
 * Maps authentication results to activation statuses: OK to Activated, WrongCode to WrongCode,
 * OutOfOrder to Pending. Other results have no entry, so a direct indexer lookup throws for them.
 */
using SydeLio.Utils;
using System.Collections.Generic;

namespace SydeLio.Utils
{
    public static class ApiDefs
    {
        public static Dictionary<Enums.Authentication, Enums.ElsaRiaActivationStatus> ElsaRiaActivationStatusMap = new Dictionary<Enums.Authentication, Enums.ElsaRiaActivationStatus>()
            {
                        { Enums.Authentication.OK, Enums.ElsaRiaActivationStatus.Activated},
                        { Enums.Authentication.WrongCode, Enums.ElsaRiaActivationStatus.WrongCode },
                        { Enums.Authentication.OutOfOrder, Enums.ElsaRiaActivationStatus.Pending },
            };
    }
}
