// Stand-in for the Unity engine's particle and audio components: present as types only.
namespace UnityEngine;

public class ParticleSystem : Component { }

public class ParticleSystemRenderer : Renderer { }

public class AudioSource : Behaviour { }
