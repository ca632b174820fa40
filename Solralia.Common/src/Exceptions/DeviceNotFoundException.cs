/*
 * Defines an ApplicationException subclass for a missing device, with or without a message.
 */
namespace Solralia.Common.Exceptions
{
    using System;

    public class DeviceNotFoundException : ApplicationException
    {
        public DeviceNotFoundException(string message)
        : base(message)
        {
        }

        public DeviceNotFoundException()
        {
        }
    }
}
