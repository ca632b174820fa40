/*
 * Pairs an operating system name with a URL string.
 */
namespace Solralia.Common.Models.DTO.v2;
public class AppRedirectUrlDto
{
    public string OperatingSystem { get; set; }
    public string Url { get; set; }
}
