// Stand-in for the Unity engine's rendering enums (UnityEngine.Rendering).
namespace UnityEngine.Rendering;

public enum GraphicsDeviceType { Null = 4 }

public enum IndexFormat { UInt16 = 0, UInt32 = 1 }

public enum ShadowCastingMode { Off = 0, On = 1 }
