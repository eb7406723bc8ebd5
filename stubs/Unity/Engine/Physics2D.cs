// Stand-in for Unity's 2D physics (Unity engine, Box2D): plain axis-aligned boxes; dynamic bodies fall under gravity and stop on the first collider below, with OnCollisionEnter2D/Stay2D/Exit2D; Raycast and point queries.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezePositionY = 2,
        FreezePosition = 3,
        FreezeRotation = 4,
        FreezeAll = 7,
    }

    public enum RigidbodyType2D
    {
        Dynamic = 0,
        Kinematic = 1,
        Static = 2,
    }

    public sealed class Rigidbody2D : Component
    {
        private RigidbodyType2D m_BodyType = RigidbodyType2D.Dynamic;
        private float m_GravityScale = 1f;
        private RigidbodyConstraints2D m_Constraints = RigidbodyConstraints2D.None;
        private bool m_Simulated = true;
        [NonSerialized] internal Vector2 m_Velocity = new Vector2(0f, 0f);
        [NonSerialized] internal bool m_Sleeping;

        public RigidbodyType2D bodyType
        {
            get { return m_BodyType; }
            set { m_BodyType = value; }
        }

        public float gravityScale
        {
            get { return m_GravityScale; }
            set { m_GravityScale = value; }
        }

        public RigidbodyConstraints2D constraints
        {
            get { return m_Constraints; }
            set
            {
                m_Constraints = value;
                if ((value & RigidbodyConstraints2D.FreezePositionX) != 0)
                {
                    m_Velocity = new Vector2(0f, m_Velocity.y);
                }
                if ((value & RigidbodyConstraints2D.FreezePositionY) != 0)
                {
                    m_Velocity = new Vector2(m_Velocity.x, 0f);
                }
            }
        }

        /// <summary>
        /// The flag is only stored, because this simulation never rotates a body. Unity turns
        /// dynamic bodies under torque and collisions unless rotation is frozen.
        /// </summary>
        public bool freezeRotation
        {
            get { return (m_Constraints & RigidbodyConstraints2D.FreezeRotation) != 0; }
            set
            {
                if (value)
                {
                    m_Constraints |= RigidbodyConstraints2D.FreezeRotation;
                }
                else
                {
                    m_Constraints &= ~RigidbodyConstraints2D.FreezeRotation;
                }
            }
        }

        public bool simulated
        {
            get { return m_Simulated; }
            set { m_Simulated = value; }
        }

        public Vector2 velocity
        {
            get { return m_Velocity; }
            set
            {
                m_Velocity = value;
                if (value.x != 0f || value.y != 0f)
                {
                    m_Sleeping = false;
                }
            }
        }

        public void Sleep()
        {
            m_Sleeping = true;
            m_Velocity = new Vector2(0f, 0f);
        }

        public void WakeUp()
        {
            m_Sleeping = false;
        }

        public bool IsSleeping()
        {
            return m_Sleeping;
        }

        public bool IsAwake()
        {
            return !m_Sleeping;
        }

        internal override void OnAttached()
        {
            PhysicsWorld.Add(this);
        }

        internal override void OnDetached()
        {
            PhysicsWorld.Remove(this);
        }
    }

    public class Collider2D : Behaviour
    {
        private Vector2 m_Offset = new Vector2(0f, 0f);
        private bool m_IsTrigger;

        public Vector2 offset
        {
            get { return m_Offset; }
            set { m_Offset = value; }
        }

        public bool isTrigger
        {
            get { return m_IsTrigger; }
            set { m_IsTrigger = value; }
        }

        public Rigidbody2D attachedRigidbody
        {
            get { return m_GameObject != null ? m_GameObject.GetComponentInParent<Rigidbody2D>(true) : null; }
        }

        public bool OverlapPoint(Vector2 point)
        {
            float minX, minY, maxX, maxY;
            return GetWorldBox(out minX, out minY, out maxX, out maxY) && point.x >= minX && point.x <= maxX && point.y >= minY && point.y <= maxY;
        }

        // World-space axis-aligned box of the collider; false when it has no shape.
        internal virtual bool GetWorldBox(out float minX, out float minY, out float maxX, out float maxY)
        {
            minX = minY = maxX = maxY = 0f;
            return false;
        }

        internal override void OnAttached()
        {
            PhysicsWorld.Add(this);
        }

        internal override void OnDetached()
        {
            PhysicsWorld.Remove(this);
        }
    }

    public sealed class BoxCollider2D : Collider2D
    {
        private Vector2 m_Size = new Vector2(1f, 1f);

        public Vector2 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        /// <summary>
        /// The transform's rotation is ignored here, so the box always stays axis-aligned in world
        /// space. Unity's BoxCollider2D turns with its transform.
        /// </summary>
        internal override bool GetWorldBox(out float minX, out float minY, out float maxX, out float maxY)
        {
            Transform t = transform;
            Vector3 center = t.position;
            Vector3 scale = t.lossyScale;
            float cx = center.x + offset.x * scale.x;
            float cy = center.y + offset.y * scale.y;
            float halfWidth = Math.Abs(m_Size.x * scale.x) * 0.5f;
            float halfHeight = Math.Abs(m_Size.y * scale.y) * 0.5f;
            minX = cx - halfWidth;
            maxX = cx + halfWidth;
            minY = cy - halfHeight;
            maxY = cy + halfHeight;
            return true;
        }
    }

    public class Collision2D
    {
        internal Collider2D m_Collider;
        internal Collider2D m_OtherCollider;

        public Collider2D collider
        {
            get { return m_Collider; }
        }

        public Collider2D otherCollider
        {
            get { return m_OtherCollider; }
        }

        public Rigidbody2D rigidbody
        {
            get { return m_Collider != null ? m_Collider.attachedRigidbody : null; }
        }

        public Rigidbody2D otherRigidbody
        {
            get { return m_OtherCollider != null ? m_OtherCollider.attachedRigidbody : null; }
        }

        public GameObject gameObject
        {
            get { return m_Collider != null ? m_Collider.gameObject : null; }
        }

        public Transform transform
        {
            get { return m_Collider != null ? m_Collider.transform : null; }
        }

        public Vector2 relativeVelocity
        {
            // This is always zero here. Unity reports the two bodies' velocity relative to each
            // other at the contact.
            get { return new Vector2(0f, 0f); }
        }
    }

    public struct RaycastHit2D
    {
        internal Collider2D m_Collider;
        internal Vector2 m_Point;
        internal Vector2 m_Normal;
        internal float m_Distance;
        internal float m_Fraction;

        public Collider2D collider
        {
            get { return m_Collider; }
        }

        public Transform transform
        {
            get { return m_Collider != null ? m_Collider.transform : null; }
        }

        public Rigidbody2D rigidbody
        {
            get { return m_Collider != null ? m_Collider.attachedRigidbody : null; }
        }

        public Vector2 point
        {
            get { return m_Point; }
        }

        public Vector2 normal
        {
            get { return m_Normal; }
        }

        public float distance
        {
            get { return m_Distance; }
        }

        public float fraction
        {
            get { return m_Fraction; }
        }

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.m_Collider != null;
        }
    }

    public class Physics2D
    {
        private static Vector2 s_Gravity = new Vector2(0f, -9.81f);

        public static Vector2 gravity
        {
            get { return s_Gravity; }
            set { s_Gravity = value; }
        }

        internal static void ResetSettings()
        {
            s_Gravity = new Vector2(0f, -9.81f);
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity)
        {
            return PhysicsWorld.Raycast(origin, direction, distance);
        }

        public static Collider2D OverlapPoint(Vector2 point)
        {
            RaycastHit2D hit = PhysicsWorld.Raycast(point, new Vector2(0f, 0f), 0f);
            return hit.m_Collider;
        }
    }

    // The simulation behind Rigidbody2D/Collider2D: fixed steps of Time.fixedDeltaTime, vertical sweeps (no tunnelling), contacts between boxes that overlap horizontally and touch vertically.
    internal static class PhysicsWorld
    {
        private const float Epsilon = 0.0001f;
        private const float ContactTolerance = 0.005f;
        private const int MaxStepsPerFrame = 500;

        private sealed class Box
        {
            public Collider2D collider;
            public Rigidbody2D body;
            public float minX, minY, maxX, maxY;
        }

        private struct Contact : IEquatable<Contact>
        {
            public Collider2D a;
            public Collider2D b;

            public Contact(Collider2D first, Collider2D second)
            {
                if (first.GetInstanceID() < second.GetInstanceID())
                {
                    a = first;
                    b = second;
                }
                else
                {
                    a = second;
                    b = first;
                }
            }

            public bool Equals(Contact other)
            {
                return ReferenceEquals(a, other.a) && ReferenceEquals(b, other.b);
            }

            public override bool Equals(object obj)
            {
                return obj is Contact other && Equals(other);
            }

            public override int GetHashCode()
            {
                return a.GetInstanceID() * 397 ^ b.GetInstanceID();
            }
        }

        private static readonly List<Rigidbody2D> s_Bodies = new List<Rigidbody2D>();
        private static readonly List<Collider2D> s_Colliders = new List<Collider2D>();
        private static HashSet<Contact> s_Contacts = new HashSet<Contact>();
        private static double s_Accumulator;

        internal static void Add(Rigidbody2D body)
        {
            s_Bodies.Add(body);
        }

        internal static void Remove(Rigidbody2D body)
        {
            s_Bodies.Remove(body);
        }

        internal static void Add(Collider2D collider)
        {
            s_Colliders.Add(collider);
        }

        internal static void Remove(Collider2D collider)
        {
            s_Colliders.Remove(collider);
        }

        internal static void Clear()
        {
            s_Bodies.Clear();
            s_Colliders.Clear();
            s_Contacts.Clear();
            s_Accumulator = 0;
        }

        internal static void Simulate(float deltaTime)
        {
            if (deltaTime <= 0f)
            {
                return;
            }
            float step = Time.fixedDeltaTime > 0f ? Time.fixedDeltaTime : 0.02f;
            s_Accumulator += deltaTime;
            int steps = 0;
            while (s_Accumulator >= step && steps < MaxStepsPerFrame)
            {
                s_Accumulator -= step;
                Step(step);
                steps++;
            }
            // When 500 steps were not enough, the remaining time is thrown away, so objects fall
            // behind real time. Unity instead limits each frame's step time with
            // Time.maximumDeltaTime.
            if (steps == MaxStepsPerFrame)
            {
                s_Accumulator = 0;
            }
        }

        private static bool IsLive(Component component)
        {
            return component.m_GameObject != null && Runtime.IsActiveInScene(component.m_GameObject);
        }

        private static bool IsLiveBody(Rigidbody2D body)
        {
            return (object)body != null && !body.m_Destroyed && body.simulated && IsLive(body);
        }

        private static List<Box> CollectBoxes(bool includeTriggers)
        {
            List<Box> boxes = new List<Box>();
            foreach (Collider2D collider in s_Colliders)
            {
                if (collider.m_Destroyed || !collider.enabled || (!includeTriggers && collider.isTrigger) || !IsLive(collider))
                {
                    continue;
                }
                Box box = new Box();
                box.collider = collider;
                if (!collider.GetWorldBox(out box.minX, out box.minY, out box.maxX, out box.maxY))
                {
                    continue;
                }
                Rigidbody2D body = collider.attachedRigidbody;
                box.body = IsLiveBody(body) ? body : null;
                boxes.Add(box);
            }
            return boxes;
        }

        private static bool Movable(Rigidbody2D body)
        {
            // Only Dynamic bodies are moved, so a Kinematic body stays still whatever its
            // velocity. Unity moves a Kinematic Rigidbody2D by its velocity each step.
            return body.bodyType == RigidbodyType2D.Dynamic;
        }

        private static float OverlapX(Box a, Box b)
        {
            return Math.Min(a.maxX, b.maxX) - Math.Max(a.minX, b.minX);
        }

        private static float OverlapY(Box a, Box b)
        {
            return Math.Min(a.maxY, b.maxY) - Math.Max(a.minY, b.minY);
        }

        private static void Step(float dt)
        {
            // Trigger colliders take no part in a step: they block nothing and produce no
            // messages. Unity sends OnTriggerEnter2D/Stay2D/Exit2D for them.
            List<Box> boxes = CollectBoxes(false);
            Dictionary<Rigidbody2D, List<Box>> bodyBoxes = new Dictionary<Rigidbody2D, List<Box>>();
            foreach (Box box in boxes)
            {
                if (box.body == null)
                {
                    continue;
                }
                List<Box> list;
                if (!bodyBoxes.TryGetValue(box.body, out list))
                {
                    list = new List<Box>();
                    bodyBoxes[box.body] = list;
                }
                list.Add(box);
            }

            List<Rigidbody2D> bodies = new List<Rigidbody2D>();
            foreach (Rigidbody2D body in s_Bodies)
            {
                if (IsLiveBody(body) && Movable(body))
                {
                    bodies.Add(body);
                }
            }

            // A sleeping body that lost what it rested on wakes up.
            foreach (Rigidbody2D body in bodies)
            {
                if (body.m_Sleeping && FallsUnderGravity(body) && !HasSupport(body, bodyBoxes, boxes))
                {
                    body.m_Sleeping = false;
                }
            }

            // Move the awake bodies, lowest first, so a body stops on the one below after that one moved.
            bodies.Sort((x, y) => Bottom(x, bodyBoxes).CompareTo(Bottom(y, bodyBoxes)));
            Vector2 gravity = Physics2D.gravity;
            foreach (Rigidbody2D body in bodies)
            {
                if (body.m_Sleeping)
                {
                    continue;
                }
                RigidbodyConstraints2D constraints = body.constraints;
                bool freezeX = (constraints & RigidbodyConstraints2D.FreezePositionX) != 0;
                bool freezeY = (constraints & RigidbodyConstraints2D.FreezePositionY) != 0;
                float vx = freezeX ? 0f : body.m_Velocity.x + gravity.x * body.gravityScale * dt;
                float vy = freezeY ? 0f : body.m_Velocity.y + gravity.y * body.gravityScale * dt;
                float dy = vy * dt;
                float dx = vx * dt;
                List<Box> own;
                bodyBoxes.TryGetValue(body, out own);
                // Only vertical movement is swept, so a body moving sideways passes through walls.
                // A falling body also stops on a dynamic body below instead of pushing it. Box2D
                // blocks motion on both axes and exchanges momentum between bodies.
                if (dy != 0f && own != null)
                {
                    float allowed = SweepY(own, dy, boxes, body);
                    if (Math.Abs(allowed - dy) > Epsilon)
                    {
                        vy = 0f;
                    }
                    dy = allowed;
                }
                body.m_Velocity = new Vector2(vx, vy);
                if (dx != 0f || dy != 0f)
                {
                    Transform t = body.transform;
                    Vector3 p = t.position;
                    t.position = new Vector3(p.x + dx, p.y + dy, p.z);
                    if (own != null)
                    {
                        foreach (Box box in own)
                        {
                            box.minX += dx;
                            box.maxX += dx;
                            box.minY += dy;
                            box.maxY += dy;
                        }
                    }
                }
            }

            // Contacts and their messages.
            HashSet<Contact> contacts = new HashSet<Contact>();
            for (int i = 0; i < boxes.Count; i++)
            {
                Box a = boxes[i];
                for (int j = i + 1; j < boxes.Count; j++)
                {
                    Box b = boxes[j];
                    if (a.body == b.body)
                    {
                        continue;
                    }
                    bool aDynamic = a.body != null && Movable(a.body);
                    bool bDynamic = b.body != null && Movable(b.body);
                    if (!aDynamic && !bDynamic)
                    {
                        continue;
                    }
                    if (OverlapX(a, b) > Epsilon && OverlapY(a, b) > -ContactTolerance)
                    {
                        contacts.Add(new Contact(a.collider, b.collider));
                    }
                }
            }
            List<Contact> entered = new List<Contact>();
            List<Contact> stayed = new List<Contact>();
            List<Contact> exited = new List<Contact>();
            foreach (Contact contact in contacts)
            {
                if (!s_Contacts.Contains(contact))
                {
                    entered.Add(contact);
                }
                else if (IsAwake(contact.a) || IsAwake(contact.b))
                {
                    stayed.Add(contact);
                }
            }
            foreach (Contact contact in s_Contacts)
            {
                if (!contacts.Contains(contact) && !contact.a.m_Destroyed && !contact.b.m_Destroyed)
                {
                    exited.Add(contact);
                }
            }
            s_Contacts = contacts;
            foreach (Contact contact in entered)
            {
                Dispatch(contact, 0);
            }
            foreach (Contact contact in stayed)
            {
                Dispatch(contact, 1);
            }
            foreach (Contact contact in exited)
            {
                Dispatch(contact, 2);
            }
        }

        private static bool FallsUnderGravity(Rigidbody2D body)
        {
            return body.gravityScale != 0f && (body.constraints & RigidbodyConstraints2D.FreezePositionY) == 0;
        }

        private static bool IsAwake(Collider2D collider)
        {
            Rigidbody2D body = collider.attachedRigidbody;
            return IsLiveBody(body) && Movable(body) && !body.m_Sleeping;
        }

        private static float Bottom(Rigidbody2D body, Dictionary<Rigidbody2D, List<Box>> bodyBoxes)
        {
            List<Box> own;
            if (!bodyBoxes.TryGetValue(body, out own) || own.Count == 0)
            {
                return body.transform.position.y;
            }
            float bottom = float.MaxValue;
            foreach (Box box in own)
            {
                bottom = Math.Min(bottom, box.minY);
            }
            return bottom;
        }

        private static bool HasSupport(Rigidbody2D body, Dictionary<Rigidbody2D, List<Box>> bodyBoxes, List<Box> boxes)
        {
            List<Box> own;
            if (!bodyBoxes.TryGetValue(body, out own))
            {
                return false;
            }
            float direction = Physics2D.gravity.y * body.gravityScale;
            foreach (Box mine in own)
            {
                foreach (Box other in boxes)
                {
                    if (other.body == body || OverlapX(mine, other) <= Epsilon)
                    {
                        continue;
                    }
                    if (direction <= 0f && other.minY < mine.minY && other.maxY >= mine.minY - ContactTolerance)
                    {
                        return true;
                    }
                    if (direction > 0f && other.maxY > mine.maxY && other.minY <= mine.maxY + ContactTolerance)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // How far the body may move vertically (toward dy) before one of its boxes meets another box.
        private static float SweepY(List<Box> own, float dy, List<Box> boxes, Rigidbody2D body)
        {
            float allowed = dy;
            foreach (Box mine in own)
            {
                foreach (Box other in boxes)
                {
                    if (other.body == body || OverlapX(mine, other) <= Epsilon)
                    {
                        continue;
                    }
                    // Only boxes lying fully below or above, within ContactTolerance, limit the
                    // move. Boxes that already overlap are neither blocked nor pushed apart,
                    // whereas Box2D separates overlapping bodies.
                    if (dy < 0f && other.maxY <= mine.minY + ContactTolerance)
                    {
                        float limit = Math.Min(0f, other.maxY - mine.minY);
                        if (limit > allowed)
                        {
                            allowed = limit;
                        }
                    }
                    else if (dy > 0f && other.minY >= mine.maxY - ContactTolerance)
                    {
                        float limit = Math.Max(0f, other.minY - mine.maxY);
                        if (limit < allowed)
                        {
                            allowed = limit;
                        }
                    }
                }
            }
            return allowed;
        }

        // kind: 0 enter, 1 stay, 2 exit. Sent to the scripts on both objects (and on their bodies' objects).
        private static void Dispatch(Contact contact, int kind)
        {
            Send(contact.a, contact.b, kind);
            Send(contact.b, contact.a, kind);
        }

        private static void Send(Collider2D self, Collider2D other, int kind)
        {
            if (self.m_Destroyed || other.m_Destroyed)
            {
                return;
            }
            Collision2D collision = new Collision2D();
            collision.m_Collider = other;
            collision.m_OtherCollider = self;
            GameObject target = self.gameObject;
            SendTo(target, collision, kind);
            Rigidbody2D body = self.attachedRigidbody;
            if (body != null && body.gameObject != target)
            {
                SendTo(body.gameObject, collision, kind);
            }
        }

        private static void SendTo(GameObject target, Collision2D collision, int kind)
        {
            if (target == null || !Runtime.IsActiveInScene(target))
            {
                return;
            }
            foreach (Component component in target.m_Components.ToArray())
            {
                MonoBehaviour behaviour = component as MonoBehaviour;
                if (behaviour == null || !behaviour.m_Awoken)
                {
                    continue;
                }
                ScriptMessages messages = behaviour.messages;
                ScriptMessages.Message message = kind == 0 ? messages.OnCollisionEnter2D : kind == 1 ? messages.OnCollisionStay2D : messages.OnCollisionExit2D;
                Runtime.Send(behaviour, message, collision);
            }
        }

        internal static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance)
        {
            // Every collider can be hit whatever its layer. Unity's default mask skips objects on
            // the Ignore Raycast layer.
            List<Box> boxes = CollectBoxes(true);
            RaycastHit2D best = new RaycastHit2D();
            float length = (float)Math.Sqrt(direction.x * direction.x + direction.y * direction.y);
            if (distance <= 0f || length == 0f)
            {
                // Point query: the smallest collider holding the point.
                float bestArea = float.MaxValue;
                foreach (Box box in boxes)
                {
                    if (origin.x >= box.minX && origin.x <= box.maxX && origin.y >= box.minY && origin.y <= box.maxY)
                    {
                        float area = (box.maxX - box.minX) * (box.maxY - box.minY);
                        if (area < bestArea)
                        {
                            bestArea = area;
                            best.m_Collider = box.collider;
                            best.m_Point = origin;
                            best.m_Distance = 0f;
                            best.m_Fraction = 0f;
                        }
                    }
                }
                return best;
            }
            float dirX = direction.x / length;
            float dirY = direction.y / length;
            float bestT = float.MaxValue;
            foreach (Box box in boxes)
            {
                float tMin = 0f;
                float tMax = distance;
                if (!Slab(origin.x, dirX, box.minX, box.maxX, ref tMin, ref tMax) || !Slab(origin.y, dirY, box.minY, box.maxY, ref tMin, ref tMax))
                {
                    continue;
                }
                if (tMin < bestT)
                {
                    bestT = tMin;
                    best.m_Collider = box.collider;
                    // The hit normal is never set and always reads zero here. Unity gives the
                    // normal of the surface that was hit.
                    best.m_Point = new Vector2(origin.x + dirX * tMin, origin.y + dirY * tMin);
                    best.m_Distance = tMin;
                    best.m_Fraction = float.IsInfinity(distance) ? 0f : tMin / distance;
                }
            }
            return best;
        }

        private static bool Slab(float origin, float direction, float min, float max, ref float tMin, ref float tMax)
        {
            if (direction == 0f)
            {
                return origin >= min && origin <= max;
            }
            float t1 = (min - origin) / direction;
            float t2 = (max - origin) / direction;
            if (t1 > t2)
            {
                float swap = t1;
                t1 = t2;
                t2 = swap;
            }
            tMin = Math.Max(tMin, t1);
            tMax = Math.Min(tMax, t2);
            return tMin <= tMax;
        }
    }
}
