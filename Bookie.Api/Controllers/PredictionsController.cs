/*
 * Exposes POST endpoints that get outcome predictions from the prediction service, either for one
 * match or for a batch of up to 20 matches. Each action passes its ids and the request's
 * cancellation token to the service. If the service throws InvalidOperationException, the action
 * logs it and returns a 502 problem response. The batch action checks its id list before calling
 * the service.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Bookie.Application.DTOs.Predictions;
using Bookie.Application.Interfaces;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace Bookie.Api.Controllers;

/// <summary>
/// Match outcome predictions.
/// </summary>
[ApiController]
[Route("api/predictions")]
[Authorize]
public class PredictionsController : ControllerBase
{
    private readonly IPredictionService _service;
    private readonly ILogger<PredictionsController> _logger;

    public PredictionsController(IPredictionService service, ILogger<PredictionsController> logger)
    {
        _service = service;
        _logger = logger;
    }

    /// <summary>Predict the outcome of a single match.</summary>
    [HttpPost("match/{matchId:int}")]
    [ProducesResponseType(typeof(MatchPredictionDto), 200)]
    [ProducesResponseType(404)]
    [ProducesResponseType(502)]
    public async Task<ActionResult<MatchPredictionDto>> PredictMatch(int matchId, CancellationToken ct)
    {
        try
        {
            var prediction = await _service.PredictMatchAsync(matchId, ct);
            // A null prediction is treated as an unknown match and returns 404; any other result
            // returns 200.
            return prediction == null ? NotFound() : Ok(prediction);
        }
        catch (System.InvalidOperationException ex)
        {
            _logger.LogError(ex, "Prediction failed for match {MatchId}", matchId);
            // The exception message goes to the client as the problem detail, with status 502 and
            // a fixed title.
            return Problem(ex.Message, statusCode: StatusCodes.Status502BadGateway, title: "Prediction unavailable");
        }
    }

    /// <summary>Predict the outcomes of several matches by id (max 20 per call).</summary>
    [HttpPost("matches")]
    [ProducesResponseType(typeof(IEnumerable<MatchPredictionDto>), 200)]
    [ProducesResponseType(400)]
    [ProducesResponseType(502)]
    public async Task<ActionResult<IEnumerable<MatchPredictionDto>>> PredictMatches(
        [FromBody] PredictMatchesRequest request, CancellationToken ct)
    {
        // The null-conditional check handles a null request as well as a null or empty list, so
        // the service never receives zero ids. Duplicate ids are not removed.
        if (request?.MatchIds == null || request.MatchIds.Count == 0)
            return BadRequest("Provide at least one match id.");
        // A list of exactly 20 ids passes; 21 ids get a 400 before any prediction work starts.
        if (request.MatchIds.Count > 20)
            return BadRequest("A maximum of 20 matches can be predicted per request.");

        try
        {
            var predictions = await _service.PredictMatchesAsync(request.MatchIds, ct);
            return Ok(predictions);
        }
        catch (System.InvalidOperationException ex)
        {
            _logger.LogError(ex, "Batch prediction failed for {Count} matches", request.MatchIds.Count);
            return Problem(ex.Message, statusCode: StatusCodes.Status502BadGateway, title: "Prediction unavailable");
        }
    }

    /// <summary>
    /// MatchIds starts as an empty list, so a body that omits it hits the empty-list 400 above.
    /// </summary>
    public class PredictMatchesRequest
    {
        public List<int> MatchIds { get; set; } = new();
    }
}
