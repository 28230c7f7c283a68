using UnityEngine;

/// <summary>
/// Holds the settings shared by the whole game.
/// </summary>
public class GameManager : MonoBehaviour {

	// The control scheme; "accelerometer" steers by tilting the device.
	public static string controlType;
}
