/*
 * Match service contract with int keys; it adds nothing to the generic CRUD service.
 */
using Bookie.Application.DTOs.Matches;

namespace Bookie.Application.Interfaces
{
    public interface IMatchService : ICrudService<MatchDto, MatchCreateDto, MatchUpdateDto, int>
    {
    }
}
