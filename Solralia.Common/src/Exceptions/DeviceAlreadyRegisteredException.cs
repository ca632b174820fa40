/*
 * Defines an ApplicationException subclass for a device that is already registered; the message is
 * optional.
 */
namespace Solralia.Common.Exceptions
{
    using System;

    public class DeviceAlreadyRegisteredException : ApplicationException
    {
        public DeviceAlreadyRegisteredException()
        {
        }

        public DeviceAlreadyRegisteredException(string errorMessage)
        : base(errorMessage)
        {
        }
    }
}
