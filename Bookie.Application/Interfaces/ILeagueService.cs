/*
 * League service contract with int keys; it adds nothing to the generic CRUD service.
 */
using Bookie.Application.DTOs.Leagues;

namespace Bookie.Application.Interfaces
{
    public interface ILeagueService : ICrudService<LeagueDto, LeagueCreateDto, LeagueUpdateDto, int>
    {
    }
}
