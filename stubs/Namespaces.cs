// Stand-in for LitJson and UnityEngine.SceneManagement: the game names them and calls nothing in them.
// An empty namespace is only seen inside its own compilation, so src/Game.csproj compiles this file.
namespace LitJson { }
namespace UnityEngine.SceneManagement { }
