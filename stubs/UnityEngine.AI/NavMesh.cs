// Stand-in for the Unity engine (UnityEngine.AI): NavMeshAgent walks straight to its destination; NavMesh queries answer with the given point.
namespace UnityEngine.AI {
	public class NavMeshAgent : Behaviour {
		Vector3 target;
		public float speed { get; set; } = 3.5f;
		public int avoidancePriority { get; set; } = 50;
		public int areaMask { get; set; } = NavMesh.AllAreas;
		public Vector3 velocity { get; set; }
		public bool hasPath { get; private set; }
		public bool pathPending => false;
		public float remainingDistance => hasPath ? Vector3.Distance(transform.position, target) : 0f;

		public bool SetDestination(Vector3 target) {
			this.target = target;
			hasPath = true;
			return true;
		}
		public void ResetPath() => hasPath = false;
		public bool Warp(Vector3 newPosition) {
			transform.position = newPosition;
			hasPath = false;
			velocity = Vector3.zero;
			return true;
		}

		// Each frame: a straight step towards the destination at speed, or the velocity the code set.
		void Update() {
			float dt = Time.deltaTime;
			if (!hasPath) {
				if (velocity != Vector3.zero) { transform.position += velocity * dt; velocity = Vector3.zero; }
				return;
			}
			Vector3 from = transform.position;
			Vector3 next = Vector3.MoveTowards(from, target, speed * dt);
			transform.position = next;
			Vector3 step = next - from;
			velocity = dt > 0f ? step / dt : Vector3.zero;
			if (new Vector3(step.x, 0, step.z).sqrMagnitude > 1E-08f) transform.rotation = Quaternion.LookRotation(new Vector3(step.x, 0, step.z));
			if (next == target) { hasPath = false; velocity = Vector3.zero; }
		}
	}

	public class NavMeshObstacle : Behaviour {
		public bool carving { get; set; }
	}

	public struct NavMeshHit {
		public Vector3 position { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public bool hit { get; set; }
	}

	public static class NavMesh {
		public const int AllAreas = -1;
		static readonly string[] builtIn = { "Walkable", "Not Walkable", "Jump" };

		public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask) {
			hit = new NavMeshHit { position = sourcePosition, hit = true };
			return true;
		}
		// Nothing blocks the way: returns false with the hit at the target.
		public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask) {
			hit = new NavMeshHit { position = targetPosition, distance = Vector3.Distance(sourcePosition, targetPosition) };
			return false;
		}
		public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int areaMask) {
			hit = new NavMeshHit { position = sourcePosition, normal = Vector3.forward, hit = true };
			return true;
		}
		// Areas beyond Unity's three built-in ones are the project's own; they come next.
		public static int GetAreaFromName(string areaName) {
			int i = System.Array.IndexOf(builtIn, areaName);
			return i >= 0 ? i : 3;
		}
	}
}
