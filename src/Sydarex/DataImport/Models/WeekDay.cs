/*
 * Lists Monday through Friday, with None first, so it is the default value.
 */
namespace Sydarex.DataImport.Models
{
    public enum WeekDay
    {
        None,
        Mon,
        Tue,
        Wed,
        Thu,
        Fri,
    };
}
