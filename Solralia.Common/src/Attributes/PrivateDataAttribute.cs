/*
 * Defines an empty marker attribute that tags code elements without carrying data.
 */
namespace Solralia.Common.Attributes
{
    using System;

    public class PrivateDataAttribute : Attribute
    {
    }
}
