/*
 * Singleton registry of scene names to Setup objects; OnLoadLevel empties it, a repeat
 * registration replaces the earlier one, and SetActiveScene shows one scene and hides the others.
 */
using System.Collections.Generic;

public class EnvironmentManager : Singleton<EnvironmentManager>
{
    Dictionary<string, Setup> _environmentDict = new Dictionary<string, Setup>();

	protected EnvironmentManager () {}

	public void OnLoadLevel() {
		_environmentDict.Clear();
	}

    public void RegisterEnvironment(string sceneName, Setup setupObject) {
		_environmentDict[sceneName] = setupObject;
    }

	public void SetActiveScene(string sceneName) {
		// An unregistered name changes nothing, so every registered scene keeps its current state.
		if (_environmentDict.ContainsKey(sceneName)) {
			_environmentDict[sceneName].SetSceneContents(true);

			// deactivate other envs
			foreach( KeyValuePair <string,Setup> entry in _environmentDict ) {
				if (entry.Key != sceneName) {
					entry.Value.SetSceneContents(false);
				}
			}
		}
	}
}
