/*
 * Sends the linkGuestAccount GraphQL mutation through QueryAsync and maps the returned user's id,
 * email and names onto UserResponse.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elrenex.Api.Id.Types;
using Elrenex.Core.API;

namespace Elrenex.Api.Id
{
    /// <summary>The identity service's signed-in operations: turn the guest account into a full account.</summary>
    public class IdApiClient : ApiClientBase
    {
        public IdApiClient(Uri endpoint, IEnumerable<IRequestInterceptor> interceptors = null) : base(endpoint, interceptors) { }

        public Task<UserResponse> LinkGuestAccountToNewAccount(string email, string password, string firstName, string lastName)
        {
            // The four arguments are packed into one object under the "input" variable; the
            // anonymous type's property names become its JSON field names, so renaming a parameter
            // changes the request.
            return QueryAsync<UserResponse>("LinkGuestAccount",
                "mutation LinkGuestAccount($input: LinkGuestAccountInput!) { linkGuestAccount(input: $input) { id email firstName lastName } }",
                new { input = new { email, password, firstName, lastName } });
        }
    }
}
