// Stand-in for the Unity engine's rendering enums (UnityEngine.Rendering).
namespace UnityEngine.Rendering;

public enum GraphicsDeviceType { Null = 4 }

public enum IndexFormat { UInt32 = 1 }
