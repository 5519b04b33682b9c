using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Abstractions;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.Mvc.Versioning;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Routing.Matching;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace TaskManager.Extensions.ApiVersioning;

/// <summary>
/// Extends the <see cref="ApiVersionMatcherPolicy"/> so that endpoints that accept all API Versions are not chosen
/// if there is an endpoint available that provides the version of the endpoint.
/// Example:
/// - GET api/Test/{version} (with all versions accepted)
/// - GET api/Test/v1
/// => /Test/v1 is selected if requested
/// </summary>
public sealed class ExplicitApiVersionMatcherPolicy : MatcherPolicy, IEndpointSelectorPolicy
{
    public ExplicitApiVersionMatcherPolicy(IOptions<ApiVersioningOptions> options, IReportApiVersions reportApiVersions,
        ILoggerFactory loggerFactory)
    {
        // Wraps the stock policy so its version filtering runs first and this class only prunes
        // what remains.
        DefaultMatcherPolicy = new ApiVersionMatcherPolicy(options, reportApiVersions, loggerFactory);

        // Same order as the wrapped policy, so it runs at the stage where version matching
        // normally happens.
        Order = DefaultMatcherPolicy.Order;
    }

    private ApiVersionMatcherPolicy DefaultMatcherPolicy { get; }
    public override int Order { get; }

    public bool AppliesToEndpoints(IReadOnlyList<Endpoint> endpoints)
    {
        return DefaultMatcherPolicy.AppliesToEndpoints(endpoints);
    }

    public Task ApplyAsync(HttpContext httpContext, CandidateSet candidates)
    {
        // The returned task is not awaited, so this relies on the wrapped policy finishing its
        // work synchronously.
        DefaultMatcherPolicy.ApplyAsync(httpContext, candidates);

        List<Candidate> validPotentialCandidates = new();
        // Null when the request names no version; then only version-neutral candidates can be kept
        // below.
        ApiVersion? requestedApiVersion = httpContext.GetRequestedApiVersion();

        for (int index = 0; index < candidates.Count; index++)
        {
            // Only consider candidates that are still valid
            if (candidates.IsValidCandidate(index))
            {
                CandidateState candidateState = candidates[index];

                // Get Api-version behavior
                ActionDescriptor? actionDescriptor = candidateState.Endpoint.Metadata.GetMetadata<ActionDescriptor>();
                if (actionDescriptor != null)
                {
                    ApiVersionModel apiVersionModel =
                        actionDescriptor.GetApiVersionModel(ApiVersionMapping.Implicit | ApiVersionMapping.Explicit);

                    // Take API-neutral endpoints as they do not care about the API version themselves
                    if (apiVersionModel.IsApiVersionNeutral)
                    {
                        // Neutral endpoints are flagged as auto so a version-specific endpoint
                        // with the same score wins over them.
                        validPotentialCandidates.Add(new Candidate(index, candidateState.Score, true));
                        continue;
                    }


                    // Compares only major and minor, so status or group parts of the requested
                    // version are ignored.
                    ApiVersion? availableVersion = apiVersionModel.ImplementedApiVersions.FirstOrDefault(x =>
                        x.MajorVersion == requestedApiVersion?.MajorVersion &&
                        x.MinorVersion == requestedApiVersion?.MinorVersion);

                    // Take the endpoint if it is not API-neutral and has the requested version
                    if (availableVersion != null)
                    {
                        // Only versions added by the convention are AutoApiVersion instances;
                        // attribute-declared ones are not.
                        validPotentialCandidates.Add(new Candidate(index, candidateState.Score,
                            availableVersion is AutoApiVersion));
                    }
                }
            }
        }

        // If there is only one candidate, there is nothing to resolve
        if (validPotentialCandidates.Count <= 1)
        {
            // Zero or one candidate leaves nothing to prefer, so the wrapped policy's result
            // stands.
            return Task.CompletedTask;
        }

        // If there is more than one candidate, check if there is an (at least one) explicit API-version candidate
        // If there is - remove all candidates with an Auto-generated API-version
        foreach (int score in validPotentialCandidates.Select(x => x.Score).Distinct())
        {
            Candidate[] candidatesWithScore = validPotentialCandidates.Where(x => x.Score == score).ToArray();
            // If every candidate in the group is auto or neutral, all are kept and ambiguity is
            // left to the router.
            if (candidatesWithScore.Any(x => !x.HasAutoGeneratedVersion))
            {
                foreach (int candidateIndex in candidatesWithScore.Where(x => x.HasAutoGeneratedVersion)
                             .Select(x => x.Index))
                {
                    candidates.SetValidity(candidateIndex, false);
                }
            }
        }

        return Task.CompletedTask;
    }
}

/// <summary>
/// Snapshot of one surviving candidate's index into the CandidateSet, its score and whether its
/// version was auto-assigned.
/// </summary>
internal class Candidate
{
    public Candidate(int index, int score, bool hasAutoGeneratedVersion)
    {
        Index = index;
        Score = score;
        HasAutoGeneratedVersion = hasAutoGeneratedVersion;
    }

    public int Index { get; set; }
    public int Score { get; set; }
    public bool HasAutoGeneratedVersion { get; set; }
}
