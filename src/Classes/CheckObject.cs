/*
 * Three-state existence result: Unknown, Exist or NoExist.
 */
namespace AdminSite.Classes;

public enum CheckObject
{
    Unknown,
    Exist,
    NoExist
}
