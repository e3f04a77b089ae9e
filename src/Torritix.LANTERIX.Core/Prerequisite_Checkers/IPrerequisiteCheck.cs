/*
 * A named condition checked asynchronously; true means the prerequisite is met.
 */
using System.Threading.Tasks;

namespace Torritix.LANTERIX.Core.Prerequisite_Checkers;

public interface IPrerequisiteCheck
{
    string Name { get; }

    Task<bool> IsMetAsync();
}
