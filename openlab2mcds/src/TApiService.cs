/*
 * Calls an OpenLab server's login, project listing and data-analysis endpoints through one shared
 * HttpClient and turns the JSON replies into model objects. SetupClient installs a bearer token,
 * and SetDAVersion and SetProjectId store the values that each data-analysis method folds into its
 * base path just before it builds a request. The per-sample and per-injection calls hand their
 * responses to HandleResponseSingle or HandleResponseList. These unwrap a payload envelope on a
 * 200 reply, and on a 202 reply they poll the job endpoint through PollForStatusAsync until the
 * job finishes or faults. The login, project, version and directory calls read the body directly
 * and throw HttpRequestException when the status is not a success.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace openlab2mcds
{
    internal class TApiService
    {
        /// <summary>
        /// Every request goes through this one client, so header changes made in SetupClient apply
        /// to all later calls. All request paths in this class are relative, so they resolve only
        /// against the client's base address.
        /// </summary>
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Holds the version string that SetupDABaseUri puts into the base path. Until it is set it
        /// is null, and interpolation turns null into an empty string.
        /// </summary>
        private string _daVersion;
        /// <summary>
        /// Holds the project id for the base path. Until SetProjectId runs it is 0, giving
        /// "/openlab/daapi/api/projects/0".
        /// </summary>
        private int _projectId;
        /// <summary>
        /// Rebuilt at the start of each data-analysis call, so it always reflects the latest
        /// SetDAVersion and SetProjectId values.
        /// </summary>
        private string _daBaseUri;

        public TApiService(HttpClient httpClient)
        {
            _httpClient = httpClient;
        }

        /// <summary>
        /// Replaces the client's default Accept list with JSON only and sets a Bearer authorization
        /// header. Because these are defaults on the shared client, every later request carries
        /// this token, and calling the method again swaps the token for all of them.
        /// </summary>
        public void SetupClient(string aToken)
        {
            _httpClient.DefaultRequestHeaders.Accept.Clear();
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", aToken);
        }

        public void SetDAVersion(string aVersion)
        {
            _daVersion = aVersion;
        }

        public void SetProjectId(int aId)
        {
            _projectId = aId;
        }

        private void SetupDABaseUri()
        {
            // The version is appended straight after "api" with no separator, so any slash must be
            // part of the version string. For example, version "/v2" with project 7 gives
            // "/openlab/daapi/api/v2/projects/7".
            _daBaseUri = $"/openlab/daapi/api{_daVersion}/projects/{_projectId}";
        }

        /// <summary>
        /// Turns a data-analysis response into one T. A 200 reply is read as an envelope and its
        /// Payload is returned. A 202 reply carries a job id, which is polled, and the finished
        /// job's payload is parsed as T. Trouble inside either success branch is logged and returns
        /// default(T) instead of throwing. Error status codes throw HttpRequestException, using the
        /// server's message when one can be read.
        /// </summary>
        public async Task<T> HandleResponseSingle<T>(HttpResponseMessage aResponse)
        {
            var responseBody = await aResponse.Content.ReadAsStringAsync();

            if (responseBody is null)
                throw new Exception($"Invalid response body. {aResponse.ReasonPhrase}");

            // Success resonses
            if (aResponse.IsSuccessStatusCode)
            {
                // Only 200 and 202 are handled here. Any other 2xx code, such as 201 or 204,
                // reaches the default case and throws a plain Exception.
                switch (aResponse.StatusCode)
                {
                    case HttpStatusCode.OK:
                    {
                        try
                        {
                            var apiResponse = JsonConvert.DeserializeObject<ApiOkSingle<T>>(responseBody);

                            // The envelope parsed but carries no payload. Its error details, if
                            // any, are logged, and the caller gets default(T), which is null for
                            // reference types.
                            if (apiResponse.Payload is null)
                            {
                                TLogger.Error($"Payload is null for API reponse of type {typeof(T).Name}. Reason: {apiResponse.Error?.Details}. (200)");
                                return default;
                            }

                            return apiResponse.Payload;
                        }
                        catch (Exception ex)
                        {
                            // Any exception raised in the try lands here, not only JSON errors. It
                            // is logged under this message and turned into default(T).
                            TLogger.Error($"Deserialization failed for type {typeof(T).Name}: {ex.Message} (200)");
                            return default;
                        }
                    }
                    case HttpStatusCode.Accepted:
                    {
                        try
                        {
                            var apiResponse = JsonConvert.DeserializeObject<ApiAccept>(responseBody);
                            // Polling is awaited inside the try. A "GetJob timed out." exception
                            // from PollForStatusAsync is therefore caught below, reported as a
                            // deserialization failure, and turned into default(T) rather than
                            // reaching the caller.
                            var job = await PollForStatusAsync(apiResponse.Id);

                            // Polling returns both Finished and Faulted jobs, so this null check
                            // is what separates a job without result data from one with it.
                            if (job.Payload is null)
                            {
                                TLogger.Error($"Payload is null for API reponse of type {typeof(T).Name}. Reason: {job.Error?.Details}. (202)");
                                return default;
                            }

                            // The job payload is turned back into text and parsed a second time,
                            // now directly as T with no envelope around it.
                            return JsonConvert.DeserializeObject<T>(job.Payload.ToString());
                        }
                        catch (Exception ex)
                        {
                            TLogger.Error($"Deserialization failed for type {typeof(T).Name}: {ex.Message} (202)");
                            return default;
                        }
                    }

                    default:
                        throw new Exception($"Error. Unknown response {aResponse.StatusCode}");
                }
            }

            // Erros
            if (aResponse.StatusCode == HttpStatusCode.BadRequest)
            {
                // A 400 reply is parsed with the ApiBadRequest shape and its Message is used. If
                // the parsed object or its Message is null, the status-code text is used instead.
                var apiError = JsonConvert.DeserializeObject<ApiBadRequest>(responseBody);
                throw new HttpRequestException(apiError?.Message ?? $"{aResponse.StatusCode} Unknown error occured");
            }
            // Check for JSON content and handle API Error structure
            if (aResponse.Content.Headers.ContentType?.MediaType == "application/json")
            {
                // Other error codes use the ApiError shape, but only when the server labelled the
                // body as JSON. Otherwise only the status code is reported.
                var apiError = JsonConvert.DeserializeObject<ApiError>(responseBody);
                throw new HttpRequestException(apiError?.Error ?? $"{aResponse.StatusCode} Unknown error occurred");
            }

            // Generic HTTP error
            throw new HttpRequestException($"{aResponse.StatusCode} Unknown error occurred.");
        }

        /// <summary>
        /// List counterpart of HandleResponseSingle with the same status handling. It returns an
        /// empty list when the payload is missing but null when an exception occurs during parsing
        /// or polling, so callers must handle both results as well as real data.
        /// </summary>
        public async Task<List<T>> HandleResponseList<T>(HttpResponseMessage aResponse)
        {
            var responseBody = await aResponse.Content.ReadAsStringAsync();

            if (responseBody is null)
                throw new Exception($"Invalid response body. {aResponse.ReasonPhrase}");

            // Success resonses
            if (aResponse.IsSuccessStatusCode)
            {
                switch (aResponse.StatusCode)
                {
                    case HttpStatusCode.OK:
                    {
                        try
                        {
                            var apiResponse = JsonConvert.DeserializeObject<ApiOkList<T>>(responseBody);
                            
                            if (apiResponse?.Payload is null)
                            {
                                TLogger.Error($"Payload is null for API reponse of type {typeof(T).Name}. Reason: {apiResponse.Error?.Details}. Returning an empty list. (200)");
                                return new List<T>();
                            }

                            return apiResponse.Payload;
                        }
                        catch (Exception ex)
                        {
                            TLogger.Error($"Deserialization failed for type {typeof(T).Name}: {ex.Message} (200)");
                            return null;
                        }
                    }

                    case HttpStatusCode.Accepted:
                    {
                        try
                        {
                            var apiResponse = JsonConvert.DeserializeObject<ApiAccept>(responseBody);
                            var job = await PollForStatusAsync(apiResponse.Id);

                            if (job.Payload is null)
                            {
                                TLogger.Error($"Payload is null for API response of type {typeof(T).Name}. Reason: {job.Error?.Details}. Returning an empty list. (202)");
                                return new List<T>();
                            }

                            // The job payload is re-parsed here as a bare JSON array of T, with no
                            // envelope.
                            return JsonConvert.DeserializeObject<List<T>>(job.Payload.ToString());
                        }
                        catch (Exception ex)
                        {
                            TLogger.Error($"Deserialization failed for type {typeof(T).Name}: {ex.Message} (202)");
                            return null;
                        }
                    }

                    default:
                        throw new Exception($"Error. Unknown response {aResponse.StatusCode}");
                }
            }

            // Erros
            if (aResponse.StatusCode == HttpStatusCode.BadRequest)
            {
                var apiError = JsonConvert.DeserializeObject<ApiBadRequest>(responseBody);
                throw new HttpRequestException(apiError?.Message ?? $"{aResponse.StatusCode} Unknown error occured");
            }
            // Check for JSON content and handle API Error structure
            if (aResponse.Content.Headers.ContentType?.MediaType == "application/json")
            {
                var apiError = JsonConvert.DeserializeObject<ApiError>(responseBody);
                throw new HttpRequestException(apiError?.Error ?? $"{aResponse.StatusCode} Unknown error occurred");
            }

            // Generic HTTP error
            throw new HttpRequestException($"{aResponse.StatusCode} Unknown error occurred.");
        }

        /// <summary>
        /// Posts the login model as UTF-8 JSON and returns the raw response body as a string. It
        /// blocks the calling thread until the reply arrives. It sets Accept on the request itself
        /// rather than relying on the defaults from SetupClient.
        /// </summary>
        public string Login(TLogin model, string storageTicket = null, string acceptLanguage = null)
        {
            var requestUri = $"/openlab/olss/v1.0/login";
            var request = new HttpRequestMessage(HttpMethod.Post, requestUri)
            {
                Content = new StringContent(
                    JsonConvert.SerializeObject(model),
                    Encoding.UTF8,
                    "application/json")
            };
            request.Headers.Accept.Clear();
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            if (storageTicket != null)
            {
                // The storage ticket is appended as a query string, exactly as given, to the
                // relative path. For example, ticket "abc" yields
                // "/openlab/olss/v1.0/login?storageTicket=abc".
                request.RequestUri = new Uri(request.RequestUri?.OriginalString + "?storageTicket=" + storageTicket, UriKind.Relative);
            }

            if (acceptLanguage != null)
            {
                request.Headers.Add("Accept-Language", acceptLanguage);
            }

            // GetAwaiter().GetResult() blocks on the task and rethrows the original exception
            // rather than wrapping it in an AggregateException.
            var response = _httpClient.SendAsync(request).GetAwaiter().GetResult();
            var responseBody = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

            if (!response.IsSuccessStatusCode)
            {
                // Only the ApiError shape is tried here. There is no separate 400 branch as in the
                // response handlers.
                if (response.Content.Headers.ContentType?.MediaType == "application/json")
                {
                    var apiError = JsonConvert.DeserializeObject<ApiError>(responseBody);
                    throw new HttpRequestException(apiError?.Error ?? $"{response.StatusCode} Unknown error occurred");
                }

                throw new HttpRequestException($"{response.StatusCode} Unknown error occurred");
            }

            return responseBody;

        }

        /// <summary>
        /// Blocking twin of GetProjectsAsync, with the same endpoint, parsing and error handling.
        /// Unlike the data-analysis calls, its error messages leave out the status code.
        /// </summary>
        public OLProjects GetProjects()
        {
            var requestUri = $"/openlab/olss/v3.0/projects";
            var response = _httpClient.GetAsync(requestUri).GetAwaiter().GetResult();
            var responseBodySuccess = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();


            if (!response.IsSuccessStatusCode)
            {
                var errorResponse = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();

                if (response.Content.Headers.ContentType?.MediaType == "application/json")
                {
                    var apiError = JsonConvert.DeserializeObject<ApiError>(errorResponse);
                    throw new HttpRequestException(apiError?.Error ?? $"Unknown error occurred");
                }

                throw new HttpRequestException($"Unknown error occurred.");
            }

            // The whole body is the project list, with no payload envelope and no job polling.
            return JsonConvert.DeserializeObject<OLProjects>(responseBodySuccess);
        }

        //Async
        public async Task<OLProjects> GetProjectsAsync()
        {
            // The project listing sits under the olss service and does not use _daBaseUri, so it
            // can run before a project id has been chosen.
            var requestUri = $"/openlab/olss/v3.0/projects";
            var response = await _httpClient.GetAsync(requestUri);
            var responseBodySuccess = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                var errorResponse = await response.Content.ReadAsStringAsync();

                if (response.Content.Headers.ContentType?.MediaType == "application/json")
                {
                    var apiError = JsonConvert.DeserializeObject<ApiError>(errorResponse);
                    throw new HttpRequestException(apiError?.Error ?? $"Unknown error occurred");
                }

                throw new HttpRequestException($"Unknown error occurred.");
            }

            return JsonConvert.DeserializeObject<OLProjects>(responseBodySuccess);
        }
        /// <summary>
        /// Returns the version reply as raw text without parsing it. Its path has no version or
        /// project part, so it can run before SetDAVersion or SetProjectId.
        /// </summary>
        public async Task<string> GetVersionAsync()
        {
            var requestUri = $"/openlab/daapi/api/version";

            var response = await _httpClient.GetAsync(requestUri);
            var responseBody = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                if (response.Content.Headers.ContentType?.MediaType == "application/json")
                {
                    var apiError = JsonConvert.DeserializeObject<ApiError>(responseBody);
                    throw new HttpRequestException(apiError?.Error ?? $"Unknown error occured");
                }

                throw new HttpRequestException("Unknown error occurred.");
            }

            return responseBody;
        }

        // GetResultsDirectory
        public async Task<OLResultsDirectory> GetResultsDirectoryAsync()
        {
            // Rebuilding the base path here means the call uses whatever version and project id
            // are in effect at this moment.
            SetupDABaseUri();
            var requestUri = $"{_daBaseUri}/directories/results";

            var response = await _httpClient.GetAsync(requestUri);
            var responseBody = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                if (response.Content.Headers.ContentType?.MediaType == "application/json")
                {
                    var apiError = JsonConvert.DeserializeObject<ApiError>(responseBody);
                    throw new HttpRequestException(apiError?.Error ?? $"{response.StatusCode} Unknown error occurred");
                }

                throw new HttpRequestException($"{response.StatusCode} Unknown error occurred");
            }

            // The directory calls parse the body as the result itself. There is no payload
            // envelope and no 202 job polling on this path.
            return JsonConvert.DeserializeObject<OLResultsDirectory>(responseBody);
        }
        public async Task<OLResultsFolderContents> GetResultsFolderContentsAsync(string aPath)
        {
            SetupDABaseUri();
            // WebUtility.UrlEncode turns spaces into '+' and slashes into %2F, so a path such as
            // "Run A/2" is sent as "Run+A%2F2".
            var requestUri = $"{_daBaseUri}/directories/results/contents?path={WebUtility.UrlEncode(aPath)}";

            var response = await _httpClient.GetAsync(requestUri);
            var responseBody = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                if (response.Content.Headers.ContentType?.MediaType == "application/json")
                {
                    var apiError = JsonConvert.DeserializeObject<ApiError>(responseBody);
                    throw new HttpRequestException(apiError?.Error ?? $"{response.StatusCode} Unknown error occurred");
                }

                throw new HttpRequestException($"{response.StatusCode} Unknown error occurred");
            }

            return JsonConvert.DeserializeObject<OLResultsFolderContents>(responseBody);
        }


        // GetResult
        public async Task<OLResult> GetResultAsync(string aLocation)
        {
            SetupDABaseUri();
            // Only the location is encoded. Any ids placed in the path or query by these methods
            // are inserted as given, so they must already be URL-safe.
            var location = WebUtility.UrlEncode(aLocation);
            var requestUri = $"{_daBaseUri}/results?location={location}";

            var response = await _httpClient.GetAsync(requestUri);

            return await HandleResponseSingle<OLResult>(response);
        }

        // GetAcquisitionMethod
        public async Task<OLAcquisitionMethod> GetAcquisitionMethodAsync(string aInjectionId, string aLocation)
        {
            SetupDABaseUri();
            var location = WebUtility.UrlEncode(aLocation);
            // Same location encoding as the other calls. The injection id goes into the query
            // unencoded beside it.
            var requestUri = $"{_daBaseUri}/methods/acquisition?location={location}&injectionId={aInjectionId}";

            var response = await _httpClient.GetAsync(requestUri);

            return await HandleResponseSingle<OLAcquisitionMethod>(response);

        }

        /// <summary>
        /// Lists the processing-method directory using the same direct parse and error handling as
        /// the results-directory calls.
        /// </summary>
        public async Task<OLProcessingMethodDirectory>GetProcessingMethodDirectoryAsync()
        {
            SetupDABaseUri();
            var requestUri = $"{_daBaseUri}/directories/methods";

            var response = await _httpClient.GetAsync(requestUri);
            var responseBody = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                if (response.Content.Headers.ContentType?.MediaType == "application/json")
                {
                    var apiError = JsonConvert.DeserializeObject<ApiError>(responseBody);
                    throw new HttpRequestException(apiError?.Error ?? $"{response.StatusCode} Unknown error occurred");
                }

                throw new HttpRequestException($"{response.StatusCode} Unknown error occurred");
            }

            return JsonConvert.DeserializeObject<OLProcessingMethodDirectory>(responseBody);
        }
        public async Task<OLProcessingMethodDirectoryContents> GetProcessingMethodDirectoryContentsAsync(string aPath)
        {
            SetupDABaseUri();
            // The folder path is encoded the same way as in GetResultsFolderContentsAsync before
            // it is placed in the query.
            var requestUri = $"{_daBaseUri}/directories/methods/contents?path={WebUtility.UrlEncode(aPath)}";

            var response = await _httpClient.GetAsync(requestUri);
            var responseBody = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                if (response.Content.Headers.ContentType?.MediaType == "application/json")
                {
                    var apiError = JsonConvert.DeserializeObject<ApiError>(responseBody);
                    throw new HttpRequestException(apiError?.Error ?? $"{response.StatusCode} Unknown error occurred");
                }

                throw new HttpRequestException($"{response.StatusCode} Unknown error occurred");
            }

            return JsonConvert.DeserializeObject<OLProcessingMethodDirectoryContents>(responseBody);
        }

        // GetSamples
        public async Task<List<OLSample>> GetSamplesAsync(string aLocation)
        {
            SetupDABaseUri();
            var location = WebUtility.UrlEncode(aLocation);
            var requestUri = $"{_daBaseUri}/samples?location={location}";

            var response = await _httpClient.GetAsync(requestUri);

            // Goes through the list handler, so the caller may receive an empty list or null as
            // well as samples.
            return await HandleResponseList<OLSample>(response);
        }

        // GetSampleCustomFields
        public async Task<List<OLSampleCustomField>> GetSampleCustomFieldsAsync(string aSampleId, string aLocation)
        {
            SetupDABaseUri();
            var location = WebUtility.UrlEncode(aLocation);
            // The sample id becomes a path segment as given. Only the location is encoded.
            var requestUri = $"{_daBaseUri}/samples/{aSampleId}/customfields?location={location}";

            var response = await _httpClient.GetAsync(requestUri);

            return await HandleResponseList<OLSampleCustomField>(response);
        }

        // GetInstrument
        public async Task<OLInstrument> GetInstrumentAsync(string aSampleId, string aLocation)
        {
            SetupDABaseUri();
            var location = WebUtility.UrlEncode(aLocation);
            var requestUri = $"{_daBaseUri}/samples/{aSampleId}/instruments?location={location}";

            var response = await _httpClient.GetAsync(requestUri);

            // Instrument data comes back as one object per sample, so this call uses the
            // single-item handler.
            return await HandleResponseSingle<OLInstrument>(response);
        }

        // GetInjections
        public async Task<List<OLInjection>> GetInjectionsAsync(string aLocation)
        {
            SetupDABaseUri();
            var location = WebUtility.UrlEncode(aLocation);
            var requestUri = $"{_daBaseUri}/injections?location={location}";

            var response = await _httpClient.GetAsync(requestUri);

            // Returns the injections of the whole location. GetSampleInjectionsAsync narrows this
            // to one sample through the path.
            return await HandleResponseList<OLInjection>(response);
        }

        // GetSampleInjections
        public async Task<List<OLInjection>> GetSampleInjectionsAsync(string aSampleId, string aLocation)
        {
            SetupDABaseUri();
            var location = WebUtility.UrlEncode(aLocation);
            var requestUri = $"{_daBaseUri}/samples/{aSampleId}/injections?location={location}";

            var response = await _httpClient.GetAsync(requestUri);

            // Same list handling as GetInjectionsAsync, with the sample id added as a path
            // segment.
            return await HandleResponseList<OLInjection>(response);
        }

        // GetChromatograms
        public async Task<List<OLChromatogram>> GetChromatogramsAsync(string aInjectionId, string aLocation)
        {
            SetupDABaseUri();
            var location = WebUtility.UrlEncode(aLocation);
            var requestUri = $"{_daBaseUri}/injections/{aInjectionId}/chromatograms?location={location}";

            var response = await _httpClient.GetAsync(requestUri);

            // Chromatograms, instrument traces and spectra matrices all follow this pattern: the
            // injection id goes in the path, the location is encoded, and the list handler is
            // used.
            return await HandleResponseList<OLChromatogram>(response);

        }

        // GetInstrumentTrace
        public async Task<List<OLInstrumentTrace>> GetInstrumentTracesAsync(string aInjectionId, string aLocation)
        {
            SetupDABaseUri();
            var location = WebUtility.UrlEncode(aLocation);
            var requestUri = $"{_daBaseUri}/injections/{aInjectionId}/instrumenttraces?location={location}";

            var response = await _httpClient.GetAsync(requestUri);

            return await HandleResponseList<OLInstrumentTrace>(response);
        }

        // GetSpectraMatrices
        public async Task<List<OLSpectraMatrix>> GetSpectraMatricesAsync(string aInjectionId, string aLocation)
        {
            SetupDABaseUri();
            var location = WebUtility.UrlEncode(aLocation);
            var requestUri = $"{_daBaseUri}/injections/{aInjectionId}/spectramatrices?location={location}";

            var response = await _httpClient.GetAsync(requestUri);

            return await HandleResponseList<OLSpectraMatrix>(response);
        }


        //GetSignalData
        public async Task<OLSignalData> GetSignalDataAsync(string aInjectionId, string aSignalId, string aLocation)
        {
            SetupDABaseUri();
            var location = WebUtility.UrlEncode(aLocation);
            var requestUri = $"{_daBaseUri}/injections/{aInjectionId}/signals/{aSignalId}/data?location={location}";

            var response = await _httpClient.GetAsync(requestUri);

            // Signal data is one object per signal, so the single-item handler is used, and a 202
            // reply is polled until the job ends.
            return await HandleResponseSingle<OLSignalData>(response);
        }

        // GetSpectrumData
        public async Task<OLSpectrumData> GetSpectrumDataAsync(string aInjectionId, string aSignalId, string aLocation, double? aTime, string aTimeUnit)
        {
            SetupDABaseUri();
            var location = WebUtility.UrlEncode(aLocation);
            // A null aTime renders as an empty value, giving "time=&timeUnit=...". Invariant
            // culture keeps the decimal point, so 1.5 is sent as "1.5" and never as "1,5" on
            // machines that use a comma.
            var requestUri = $"{_daBaseUri}/injections/{aInjectionId}/signals/{aSignalId}/spectrumdata?" +
                $"location={location}&time={aTime?.ToString(CultureInfo.InvariantCulture)}&timeUnit={aTimeUnit}";

            var response = await _httpClient.GetAsync(requestUri);

            return await HandleResponseSingle<OLSpectrumData>(response);
        }

        // ExtractSpectrum
        public async Task<OLExtractedSpectrum> ExtractSpectrumAsync(string aInjectionId, string aSignalId, string aLocation, double aMinTime, double aMaxTime, string aTimeUnit = "Minutes")
        {
            SetupDABaseUri();
            var location = WebUtility.UrlEncode(aLocation);
            // All inputs travel in the query string. For example, minTime 0.5 and maxTime 2 become
            // "minTime=0.5&maxTime=2&timeUnit=Minutes" when the default unit is used.
            var requestUri = $"{_daBaseUri}/injections/{aInjectionId}/signals/{aSignalId}/extractspectrum?" +
                $"location={location}&minTime={aMinTime.ToString(CultureInfo.InvariantCulture)}&maxTime={aMaxTime.ToString(CultureInfo.InvariantCulture)}&timeUnit={aTimeUnit}";
            // Sent as a POST with no body. The reply goes through the single-item handler like the
            // GET calls, including job polling on 202.
            var request = new HttpRequestMessage(HttpMethod.Post, requestUri);

            var response = await _httpClient.SendAsync(request);

            return await HandleResponseSingle<OLExtractedSpectrum>(response);
        }

        // GetProcessingMethod
        public async Task<OLProcessingMethod> GetProcessingMethodAsync(string aInjectionId, string aLocation)
        {
            SetupDABaseUri();
            var location = WebUtility.UrlEncode(aLocation);
            // Fetches the processing method linked to an injection, mirroring the
            // acquisition-method call but on the "linked" path.
            var requestUri = $"{_daBaseUri}/methods/linked?location={location}&injectionId={aInjectionId}";

            var response = await _httpClient.GetAsync(requestUri);

            return await HandleResponseSingle<OLProcessingMethod>(response);
        }

        /// <summary>
        /// Fetches one job status. Any non-success reply returns null instead of throwing, which
        /// PollForStatusAsync treats as "not done yet" and retries.
        /// </summary>
        public async Task<OLJob> GetJobAsync(string statusRequestUri)
        {
            var response = await _httpClient.GetAsync(statusRequestUri);

            if (response.IsSuccessStatusCode)
            {
                var responseBody = await response.Content.ReadAsStringAsync();
                return JsonConvert.DeserializeObject<OLJob>(responseBody);
            }

            return null;
        }

        /// <summary>
        /// Waits, then checks the job, returning it when its status is "Finished" or "Faulted".
        /// After ten checks without either status it throws.
        /// </summary>
        public async Task<OLJob> PollForStatusAsync(string aJobId)
        {
            SetupDABaseUri();
            var requestUrl = _daBaseUri + $"/jobs/{aJobId}";

            int maxAttempts = 10;  // Maximum number of attempts
            int delay = 80;        // Initial delay between retries in ms
            int slope = 10;        // Will increase delay with x ms for each iteration

            int attempt = 0;

            while (attempt < maxAttempts)
            {
                // The wait comes before the first check, so even a job that is already finished
                // costs 80 ms.
                await Task.Delay(delay);

                var job = await GetJobAsync(requestUrl);

                // The status is compared as an exact, case-sensitive string. A null job, or any
                // other status, falls through and the loop tries again.
                if (job?.Status == "Finished")
                {
                    return job;
                }
                if (job?.Status == "Faulted")
                {
                    // A faulted job is returned rather than thrown, so callers learn of the fault
                    // only through its missing payload.
                    TLogger.Debug("\n " + job.Error.Details);
                    return job;
                }



                attempt++;
                // Traced across the ten attempts, the waits are 80, 90, 110, 150, 230, 390, 710,
                // 1350, 2630 and 5190 ms. That is about 10.9 s of waiting in all, plus request
                // time, before the timeout.
                delay += Math.Min(slope, 10000);    // Delay increase with x ms for each iteration
                slope *= 2;      // Slope increase

            }

            // Reached only when all ten checks have returned null or a status other than Finished
            // or Faulted.
            throw new Exception("GetJob timed out.");
        }
    }
}
