/*
 * Names dependency-injection scopes, from ROOT at zero to IN_GAME.
 */
using VContainer;
using VContainer.Unity;

namespace Elrenex.Core.Ioc
{
    public enum Scope
    {
        ROOT = 0,
        SERVER_ROOT = 1,
        CLIENT_ROOT = 2,
        INTRO = 3,
        LOGIN = 4,
        IN_GAME = 5
    }
}
