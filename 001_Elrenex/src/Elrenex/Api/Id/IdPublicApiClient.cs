/*
 * Sends the two public identity mutations, user creation and forgot password. Each wraps the
 * caller's input object as the single "input" variable and maps the reply's root field onto its
 * result type.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Elrenex.Api.Id.Types;
using Elrenex.Core.API;

namespace Elrenex.Api.Id
{
    /// <summary>The identity service's public operations: sign up and forgot password. Field errors come back as a GraphQLException.</summary>
    public class IdPublicApiClient : ApiClientBase
    {
        public IdPublicApiClient(Uri endpoint, IEnumerable<IRequestInterceptor> interceptors = null) : base(endpoint, interceptors) { }

        public Task<UserResponse> CreateUser(CreateUser input)
        {
            // This selection also asks for gender, which the link mutation in IdApiClient does not
            // request.
            return QueryAsync<UserResponse>("CreateUser",
                "mutation CreateUser($input: CreateUserInput!) { createUser(input: $input) { id email firstName lastName gender } }",
                new { input });
        }

        public Task<ForgotPasswordResult> ForgotPassword(ForgotPasswordInput input)
        {
            // The server's own success flag and message come back in ForgotPasswordResult; only
            // GraphQL errors throw.
            return QueryAsync<ForgotPasswordResult>("ForgotPassword",
                "mutation ForgotPassword($input: ForgotPasswordInput!) { forgotPassword(input: $input) { success message } }",
                new { input });
        }
    }
}
