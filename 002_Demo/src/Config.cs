/*
 * Asset holding raw byte arrays of game data; CreateAssetMenu exposes it under the editor's
 * asset-creation menu.
 */
using UnityEngine;
using UnityEngine.UI;

[CreateAssetMenu]
public class Config : ScriptableObject
{
	public byte[] DevelopData;
	public byte[] DevelopData_GJN;
	public byte[] LevelData;
	public byte[] LevelData_GJN;
	public byte[] TitleData;
	public byte[] DanmuData;
	public byte[] ScratchData;
}
