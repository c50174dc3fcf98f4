using System;
using Elrenex.Features.Client.Runner;
using Elrenex.Service.Interaction;
using Elrenex.Shared.Config.Network;
using UnityEngine;
using VContainer;

namespace Elrenex._App.Core.Shared.USER_HOME.Scripts
{
    /// <summary>
    /// Takes the user to their home world (the network config's default world) and hands the home
    /// scene's portals the services they need.
    /// </summary>
    public class UserHomeLoader : MonoBehaviour
    {
        public static event Action OnJoinUserHome;

        [Inject] private InteractionServiceClient _interactionServiceClient;
        [Inject] private JoinWorldRequester _joinWorldRequester;
        [Inject] private ElrenexNetworkConfig _elrenexNetworkConfig;

        public InteractionServiceClient InteractionServiceClient => _interactionServiceClient;
        public JoinWorldRequester JoinWorldRequester => _joinWorldRequester;

        /// <summary>
        /// Listeners clear the old world's data first; the home world is then looked up and joined.
        /// </summary>
        public async void JoinUserHome()
        {
            OnJoinUserHome?.Invoke();

            var homeWorld = await _joinWorldRequester.GetWorldInfoById(_elrenexNetworkConfig.worldDefaultId);
            if (homeWorld == null)
            {
                Debug.LogError($"[UserHomeLoader] Home world not found. id=[{_elrenexNetworkConfig.worldDefaultId}]");
                return;
            }

            _joinWorldRequester.SendJoinWorldRequest(homeWorld);
        }
    }
}
