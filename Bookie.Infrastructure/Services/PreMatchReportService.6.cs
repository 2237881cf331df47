using Bookie.Application.Interfaces;

namespace Bookie.Infrastructure.Services;

public partial class PreMatchReportService : IPreMatchReportService
{
}
