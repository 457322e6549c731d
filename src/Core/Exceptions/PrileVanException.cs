/*
 * Framework exception that may carry an EnumStateCode; the message-only constructor leaves Code at
 * its default, Ok.
 */
using PrileVan.Core.Domain;

namespace PrileVan.Core.Exceptions
{
    /// <summary>
    /// 框架异常
    /// </summary>
    public class PrileVanException : Exception
    {
        public PrileVanException(string message) : base(message)
        {
        }

        public PrileVanException(string message, EnumStateCode code) : base(message)
        {
            Code = code;
        }

        public EnumStateCode Code { get; }
    }
}
