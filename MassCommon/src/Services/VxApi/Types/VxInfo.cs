/*
 * Connection settings for VX; IsValid accepts either of two credential forms.
 */
using MassCommon.Extensions;

namespace MassCommon.Services.VxApi.Types
{
    public class VxInfo
    {
        public string Host { get; set; }
        public ushort Port { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string AuthToken { get; set; }

        /// <summary>
        /// Needs a valid Host and a non-zero Port, plus either both Username and Password or an
        /// AuthToken. For example, Host, Port and only an AuthToken pass; Username without Password
        /// and without a token fails.
        /// </summary>
        public bool IsValid
        {
            get
            {
                var baseValid = Host.IsValid() && Port != 0;
                var passValid = baseValid && Username.IsValid() && Password.IsValid();
                var authValid = baseValid && AuthToken.IsValid();
                return passValid || authValid;
            }
        }
    }
}
