/*
 * Holds an operating system id and an optional, nullable name.
 */
using System.ComponentModel.DataAnnotations;

namespace Solralia.Common.Models.DTO.v2;
public class OperatingSystemModel
{
    public int Id { get; set; }
    public string? Name { get; set; }
}
