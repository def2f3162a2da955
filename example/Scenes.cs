/*
 * Builds each scene of the example entirely in code. Register pairs every scene name with the
 * action that Builder returns for it and hands the pair to EngineHost.AddScene. Each builder
 * creates the scene's objects through Art, attaches the game's components and fills the fields a
 * scene file would set. Village and WaveTest share one builder that differs only in whether
 * GameFlow is present and the director starts itself. Village and Limbo both take the player from
 * Player, the full rig of components, camera, view model and body.
 */
using System;
using System.Collections.Generic;
using Lanlerix.Animation;
using Lanlerix.Audio;
using Lanlerix.Combat;
using Lanlerix.Enemies;
using Lanlerix.Game;
using Lanlerix.Movement;
using Lanlerix.Style;
using Lanlerix.Vfx;
using UnityEngine;

namespace Lanlerix.Example
{
    /// <summary>
    /// The four scenes of the build, made in code as the scene files would hold them: objects,
    /// the game's components and the fields a scene sets. The game's logic stays in src.
    /// WaveTest, outside the default build, is the village without GameFlow.
    /// </summary>
    public static class Scenes
    {
        public const string WaveScene = "WaveTest";
        /// <summary>
        /// This is the scene list when Main gets no arguments, and its first entry is loaded first.
        /// </summary>
        public static readonly string[] Build = { MainMenu.SceneName, GameFlow.ExecutionScene, GameFlow.VillageScene, GameFlow.AfterlifeScene };

        public static void Register(IEnumerable<string> names)
        {
            // Builder runs here for every name, so an unknown name fails with ArgumentException at
            // startup, before any scene loads.
            foreach (var name in names) EngineHost.AddScene(name, Builder(name));
        }

        public static Action Builder(string name) => name switch
        {
            MainMenu.SceneName => Menu,
            GameFlow.ExecutionScene => Execution,
            GameFlow.VillageScene => Village,
            WaveScene => WaveTest,
            GameFlow.AfterlifeScene => Limbo,
            _ => throw new ArgumentException($"No scene named {name}"),
        };

        static readonly Color Snow = new Color(0.9f, 0.9f, 0.92f), Wood = new Color(0.35f, 0.25f, 0.18f), Cloth = new Color(0.55f, 0.52f, 0.48f);
        /// <summary>
        /// These state names are shared by the controller of every human figure in the menu,
        /// execution, village and afterlife scenes.
        /// </summary>
        static readonly string[] People = { "Idle", "Walk", "Run", "Talk", "Pray", "Cower", "Throw", "Hit", "Death", "GetUp" };

        // ---------------------------------------------------------------- MainMenu

        static void Menu()
        {
            var cam = Art.Cam("MenuCamera", null, true);
            var hero = new GameObject("Zhdan").transform;
            // Speed, VSpeed and LocoRate are the same float names that Player's body controller
            // declares.
            Art.Animated(hero, Art.Controller(People, "Speed", "VSpeed", "LocoRate"));
            Art.Piece("Body", PrimitiveType.Capsule, hero, new Vector3(0f, 1f, 0f), Vector3.one, Art.Mat(Cloth));
            var menu = new GameObject("MainMenu").AddComponent<MainMenu>();
            menu.cam = cam;
            menu.focus = hero;
            menu.front = Vector3.forward;
            menu.pyre = new Vector3(0f, 0f, -6f);
            // There is one torch on each side of the hero, at x -3 and x 3, and each has a flicker
            // component and its own fire particles at the light.
            foreach (var x in new[] { -3f, 3f })
            {
                var torch = Art.Lamp("Torch", LightType.Point, new Vector3(x, 2f, 2f), 6f, new Color(1f, 0.6f, 0.3f));
                torch.range = 8f;
                torch.gameObject.AddComponent<TorchFlicker>();
                Art.Particles("Fire", torch.transform, Vector3.zero);
            }
            // A block 1 m thick and centred at y -0.5 puts the ground's top face at y 0, where the
            // figures stand.
            Art.Block("Ground", new Vector3(0f, -0.5f, 0f), new Vector3(60f, 1f, 60f), Art.Mat(Snow));
            Art.Music("menu", "menu");
            Art.Sfx("cloth", "punch_light", "fire_burst");
        }

        // ---------------------------------------------------------------- Execution

        static void Execution()
        {
            // One controller instance is shared by every figure in the cutscene.
            var people = Art.Controller(People);
            var stake = new GameObject("Stake").transform;
            Art.Piece("Pole", PrimitiveType.Cylinder, stake, new Vector3(0f, 1.5f, -0.3f), new Vector3(0.25f, 1.5f, 0.25f), Art.Mat(Wood));
            var cut = new GameObject("Cutscene").AddComponent<ExecutionCutscene>();
            cut.cam = Art.Cam("Camera", null, true);
            cut.stake = stake;
            cut.front = Vector3.forward;
            cut.fill = Art.Lamp("Fill", LightType.Point, Vector3.up * 2f, 4f, Color.white);

            var zhdan = Person("Zhdan", Vector3.zero, 0f, people);
            cut.zhdan = zhdan;
            // The ropes hang on the Model child that carries Zhdan's animator, 1.2 m up.
            cut.ropes = Art.Piece("Ropes", PrimitiveType.Cylinder, zhdan.transform, new Vector3(0f, 1.2f, 0f), new Vector3(0.6f, 0.1f, 0.6f), Art.Mat(Wood));
            // BoundPose goes on that same Model object. Its bones are built under it, and its
            // anchor is on the stake.
            cut.bound = Bound(zhdan.transform, stake);
            cut.gavrila = Person("Gavrila", new Vector3(-3f, 0f, 7f), 180f, people);
            cut.nikodim = Person("Nikodim", new Vector3(3f, 0f, 7f), 180f, people);
            cut.king = Person("King", new Vector3(0f, 1f, 12f), 180f, people);
            cut.korney = Person("Korney", new Vector3(6f, 0f, 4f), 270f, people);
            // korneyFrom is the same point Korney is spawned at, and korneyTo lies next to the
            // stake.
            cut.korneyFrom = new Vector3(6f, 0f, 4f);
            cut.korneyTo = new Vector3(1.5f, 0f, 1.5f);
            cut.korneyTorch = Art.Piece("Torch", PrimitiveType.Cylinder, cut.korney.transform, new Vector3(0.4f, 1.2f, 0.3f), new Vector3(0.08f, 0.4f, 0.08f), Art.Mat(Wood)).transform;
            var crowd = new List<Animator>();
            for (int i = 0; i < 8; i++)
                crowd.Add(Person("Villager", new Vector3(-6f + i * 1.7f, 0f, 9f + (i % 2)), 180f, people));
            cut.crowd = crowd.ToArray();

            var pyre = new GameObject("Pyre").transform;
            cut.pyreFire = Art.Particles("PyreFire", pyre, Vector3.up * 0.5f);
            var emission = cut.pyreFire.emission;
            // Only the fire gets an emission rate of 120 per second; the embers and smoke keep
            // their defaults.
            emission.rateOverTime = 120f;
            cut.pyreEmbers = Art.Particles("PyreEmbers", pyre, Vector3.up);
            cut.pyreSmoke = Art.Particles("PyreSmoke", pyre, Vector3.up * 2f);
            // The pyre light starts at intensity 0, so it is dark until something raises it.
            cut.pyreLight = Art.Lamp("PyreLight", LightType.Point, Vector3.up, 0f, new Color(1f, 0.55f, 0.2f));
            cut.pyreSound = pyre.gameObject.AddComponent<AudioSource>();
            cut.pyreSound.clip = Art.Silence("pyre", 30f);
            cut.pyreSound.loop = true;
            // The 30 s looping clip does not start on load.
            cut.pyreSound.playOnAwake = false;

            Art.Block("Ground", new Vector3(0f, -0.5f, 0f), new Vector3(80f, 1f, 80f), Art.Mat(Snow));
            Art.Music("menu", "menu", "boss");
            Art.Sfx("fire_burst");
        }

        /// <summary>
        /// The returned Animator sits on the Model child, so its transform is one level below the
        /// rotated root that carries the person's name.
        /// </summary>
        static Animator Person(string name, Vector3 position, float yaw, RuntimeAnimatorController controller)
        {
            var root = new GameObject(name).transform;
            // The yaw turns the figure about Y only; for example, 180 makes figures placed at
            // positive z face the stake at the origin.
            root.SetPositionAndRotation(position, Quaternion.Euler(0f, yaw, 0f));
            var animator = Art.Animated(root, controller);
            Art.Piece("Body", PrimitiveType.Capsule, animator.transform, new Vector3(0f, 1f, 0f), new Vector3(0.7f, 0.9f, 0.5f), Art.Mat(Cloth));
            return animator;
        }

        /// <summary>
        /// Builds a small skeleton of empty transforms for BoundPose: a chest 1.35 m up with the
        /// head above it, and on each side an upper arm, forearm and hand chained so that moving a
        /// parent carries its children.
        /// </summary>
        static BoundPose Bound(Transform zhdan, Transform stake)
        {
            var model = zhdan;
            Transform Bone(string name, Transform parent, Vector3 at)
            {
                var t = new GameObject(name).transform;
                t.SetParent(parent, false);
                t.localPosition = at;
                return t;
            }
            var pose = model.gameObject.AddComponent<BoundPose>();
            pose.chest = Bone("Chest", model, new Vector3(0f, 1.35f, 0f));
            pose.head = Bone("Head", pose.chest, new Vector3(0f, 0.35f, 0f));
            pose.upperL = Bone("UpperArmL", pose.chest, new Vector3(-0.22f, 0.15f, 0f));
            pose.foreL = Bone("ForearmL", pose.upperL, new Vector3(0f, -0.3f, 0f));
            pose.handL = Bone("HandL", pose.foreL, new Vector3(0f, -0.28f, 0f));
            pose.upperR = Bone("UpperArmR", pose.chest, new Vector3(0.22f, 0.15f, 0f));
            pose.foreR = Bone("ForearmR", pose.upperR, new Vector3(0f, -0.3f, 0f));
            pose.handR = Bone("HandR", pose.foreR, new Vector3(0f, -0.28f, 0f));
            // The anchor belongs to the stake rather than to Zhdan, so it stays where it is when
            // his bones move.
            pose.anchor = Bone("Knot", stake, new Vector3(0f, 1.1f, -0.45f));
            return pose;
        }

        // ---------------------------------------------------------------- VillageTest

        static void Village() => Village(true);

        /// <summary>The village with no GameFlow: WaveDirector starts by itself and restarts on R or Enter.</summary>
        static void WaveTest() => Village(false);

        /// <summary>
        /// withFlow chooses the story setup, which adds GameFlow and its intro slides, over the
        /// wave test.
        /// </summary>
        static void Village(bool withFlow)
        {
            var player = Player(Vector3.zero, 0f);
            if (withFlow)
            {
                var flow = new GameObject("GameFlow").AddComponent<GameFlow>();
                // There are two intro slides, each a blank 16 by 9 texture with a caption.
                flow.intro.Add(new GameFlow.Slide { image = Art.Blank(), text = "[комикс, кадр 1: заглушка]" });
                flow.intro.Add(new GameFlow.Slide { image = Art.Blank(), text = "[комикс, кадр 2: заглушка]" });
            }

            var director = new GameObject("WaveDirector").AddComponent<WaveDirector>();
            director.autoStart = !withFlow;
            var kinds = (EnemyKind[])Enum.GetValues(typeof(EnemyKind));
            // One template is built per EnemyKind value, in the order Enum.GetValues returns.
            director.templates = Array.ConvertAll(kinds, Template);
            var points = new List<Vector3>();
            for (int i = 0; i < 16; i++)
            {
                // This gives sixteen points 22.5 degrees apart, alternating between radius 22 and
                // radius 30. For example, i = 1 gives an angle of 22.5 degrees and r 30, so about
                // (27.7, 0, 11.5). All points lie inside the fences at 55.
                float a = i * Mathf.PI / 8f, r = i % 2 == 0 ? 22f : 30f;
                points.Add(new Vector3(Mathf.Cos(a) * r, 0f, Mathf.Sin(a) * r));
            }
            director.spawnPoints = points.ToArray();
            new GameObject("GameHud").AddComponent<GameHud>().director = director;

            Art.Block("Ground", new Vector3(0f, -0.5f, 0f), new Vector3(120f, 1f, 120f), Art.Mat(Snow));
            foreach (var (x, z) in new[] { (0f, 55f), (0f, -55f), (55f, 0f), (-55f, 0f) })
                Art.Block("Fence", new Vector3(x, 2f, z), x == 0f ? new Vector3(110f, 4f, 1f) : new Vector3(1f, 4f, 110f), Art.Mat(Wood));
            Art.Block("House", new Vector3(-12f, 2f, 10f), new Vector3(6f, 4f, 5f), Art.Mat(Wood));
            Art.Block("House", new Vector3(13f, 2f, -9f), new Vector3(5f, 4f, 6f), Art.Mat(Wood));
            Art.Block("Well", new Vector3(9f, 0.5f, 9f), new Vector3(1.5f, 1f, 1.5f), Art.Mat(Cloth));

            var people = Art.Controller(People);
            Villager(VillagerNpc.Role.Wanderer, new Vector3(8f, 0f, 6f), people);
            Villager(VillagerNpc.Role.Talker, new Vector3(-7f, 0f, 5f), people);
            Villager(VillagerNpc.Role.Prayer, new Vector3(4f, 0f, -7f), people);
            Villager(VillagerNpc.Role.Guard, new Vector3(-6f, 0f, -6f), people);
            // Only the patrol villager gets waypoints: three points near its spawn at (-14, 0,
            // -6).
            Villager(VillagerNpc.Role.Patrol, new Vector3(-14f, 0f, -6f), people).waypoints =
                new[] { new Vector3(-16f, 0f, -4f), new Vector3(-16f, 0f, -8f), new Vector3(-12f, 0f, -8f) };
            Villager(VillagerNpc.Role.Stander, new Vector3(10f, 0f, 2f), people);
            Dummy(new Vector3(0f, 0f, 2.2f));
            // Two dummies stand side by side in front of the player, and only the second is
            // anchored.
            Dummy(new Vector3(2f, 0f, 2.2f)).anchored = true;

            // A directional light's position has no effect, so its rotation of 50 and 30 degrees
            // alone sets the light direction.
            Art.Lamp("Sun", LightType.Directional, new Vector3(0f, 10f, 0f), 1f, Color.white).transform.rotation = Quaternion.Euler(50f, 30f, 0f);
            // The first argument is the starting track; the boss, hell and limbo tracks are loaded
            // with it.
            Art.Music("battle", "battle", "boss", "hell", "limbo");
            Art.Sfx(Art.SfxIds.ToArray());
        }

        static Enemy Template(EnemyKind kind)
        {
            var go = new GameObject("Template_" + kind);
            // The 1.8 m capsule is centred 0.9 m up, so its bottom rests at the object's origin on
            // the ground.
            var capsule = go.AddComponent<CapsuleCollider>();
            capsule.center = new Vector3(0f, 0.9f, 0f);
            capsule.height = 1.8f;
            capsule.radius = 0.4f;
            var e = go.AddComponent<Enemy>();
            e.kind = kind;
            e.burnMaterial = Art.Mat(new Color(1f, 0.48f, 0.1f));
            e.telegraphMaterial = Art.Mat(new Color(0.64f, 0.07f, 0.11f));
            e.arrowMaterial = Art.Mat(new Color(0.05f, 0.05f, 0.05f));
            e.waterMaterial = Art.Mat(new Color(0.37f, 0.53f, 0.66f));
            // Only Pitchfork and Executioner override stats here. Every other kind keeps the
            // values Enemy already holds.
            switch (kind)
            {
                case EnemyKind.Pitchfork: e.maxHealth = 45f; e.damage = 8f; e.windup = 0.45f; e.lunge = 6f; break;
                case EnemyKind.Executioner: e.maxHealth = 350f; e.damage = 25f; e.poise = 20f; e.mass = 4f; break;
            }
            // The controller is built after the kind and stats are set, and it includes whatever
            // state name e.attackClip holds at that moment.
            e.animator = Art.Animated(go.transform, Art.Controller(new[] { "Idle", "Run", "Walk", "Hit", "Death", e.attackClip }));
            var model = e.animator.transform;
            // Executioners are near black, and every other kind wears cloth.
            var look = Art.Mat(kind == EnemyKind.Executioner ? new Color(0.1f, 0.1f, 0.1f) : Cloth);
            Art.Piece("Torso", PrimitiveType.Capsule, model, new Vector3(0f, 1f, 0f), new Vector3(0.7f, 0.6f, 0.45f), look);
            Art.Piece("Head", PrimitiveType.Sphere, model, new Vector3(0f, 1.7f, 0f), Vector3.one * 0.3f, look);
            // Eight limb cubes, each 0.15 by 0.35 by 0.15, are mirrored in x: the arms sit at
            // shoulder and elbow height and the legs at thigh and shin height.
            foreach (var (limb, x, y) in new[] { ("UpperArmL", -0.4f, 1.3f), ("UpperArmR", 0.4f, 1.3f), ("ForearmL", -0.45f, 1f), ("ForearmR", 0.45f, 1f),
                                                  ("ThighL", -0.15f, 0.6f), ("ThighR", 0.15f, 0.6f), ("ShinL", -0.15f, 0.25f), ("ShinR", 0.15f, 0.25f) })
                Art.Piece(limb, PrimitiveType.Cube, model, new Vector3(x, y, 0f), new Vector3(0.15f, 0.35f, 0.15f), look);
            // The template is left inactive, so it does not act in the scene itself.
            go.SetActive(false);
            return e;
        }

        static VillagerNpc Villager(VillagerNpc.Role role, Vector3 position, RuntimeAnimatorController controller)
        {
            var go = new GameObject("Villager_" + role);
            go.transform.position = position;
            // Villagers use the same 1.8 m capsule as enemies, but with a 0.35 m radius.
            var capsule = go.AddComponent<CapsuleCollider>();
            capsule.center = new Vector3(0f, 0.9f, 0f);
            capsule.height = 1.8f;
            capsule.radius = 0.35f;
            var npc = go.AddComponent<VillagerNpc>();
            npc.role = role;
            npc.animator = Art.Animated(go.transform, controller);
            Art.Piece("Body", PrimitiveType.Capsule, npc.animator.transform, new Vector3(0f, 1f, 0f), new Vector3(0.7f, 0.9f, 0.5f), Art.Mat(Cloth));
            return npc;
        }

        static TrainingDummy Dummy(Vector3 position)
        {
            var go = new GameObject("TrainingDummy");
            go.transform.position = position;
            var capsule = go.AddComponent<CapsuleCollider>();
            capsule.center = new Vector3(0f, 1f, 0f);
            capsule.height = 2f;
            capsule.radius = 0.35f;
            // The dummy has a 30 kg Rigidbody, unlike villagers and enemy templates, which carry
            // only colliders.
            go.AddComponent<Rigidbody>().mass = 30f;
            var dummy = go.AddComponent<TrainingDummy>();
            dummy.body = Art.Piece("Body", PrimitiveType.Capsule, go.transform, new Vector3(0f, 1f, 0f), new Vector3(0.7f, 1f, 0.7f), Art.Mat(Cloth)).GetComponent<Renderer>();
            var label = new GameObject("Label");
            label.transform.SetParent(go.transform, false);
            label.transform.localPosition = new Vector3(0f, 2.3f, 0f);
            // The label sits 2.3 m up, above the top of the 2 m capsule, with its own MeshRenderer
            // and a TextMesh.
            label.AddComponent<MeshRenderer>();
            dummy.label = label.AddComponent<TextMesh>();
            return dummy;
        }

        // ---------------------------------------------------------------- Afterlife

        static void Limbo()
        {
            var player = Player(Vector3.zero, 0f);
            // The ground block is kept so that Afterlife can take its Renderer.
            var ground = Art.Block("Ground", new Vector3(0f, -0.5f, 0f), new Vector3(120f, 1f, 120f), Art.Mat(Color.white));
            var life = new GameObject("Afterlife").AddComponent<Afterlife>();
            life.ground = ground.GetComponent<Renderer>();
            // Passing true includes inactive children, so the player's camera is found even if its
            // object is inactive.
            life.cam = player.GetComponentInChildren<Camera>(true);
            life.sun = Art.Lamp("Sun", LightType.Directional, new Vector3(0f, 10f, 0f), 1f, Color.white);
            // This blank texture is 3 by 4, taller than wide, unlike the 16 by 9 default.
            life.limboImage = Art.Blank(3, 4);

            life.limbo = new GameObject("Limbo").transform;
            life.limbo.position = new Vector3(0f, 0f, 14f);
            Art.Animated(life.limbo, Art.Controller(new[] { "Idle", "Walk" }));
            // GetChild(0) is the Model child that Animated just created, because the Limbo root
            // has no other children.
            Art.Piece("Robe", PrimitiveType.Capsule, life.limbo.GetChild(0), new Vector3(0f, 1.1f, 0f), new Vector3(0.8f, 1.1f, 0.8f), Art.Mat(Color.gray));

            life.hellFire = Art.Particles("HellFire", null, Vector3.zero);
            life.hellFire.gameObject.SetActive(false);
            life.endCam = Art.Cam("EndCamera", null, true);
            // The end camera starts inactive, like the hell fire, and it is tagged MainCamera just
            // as the player's camera is.
            life.endCam.gameObject.SetActive(false);

            life.actor = new GameObject("ZhdanActor").transform;
            Art.Animated(life.actor, Art.Controller(People));
            Art.Piece("Body", PrimitiveType.Capsule, life.actor.GetChild(0), new Vector3(0f, 1f, 0f), new Vector3(0.7f, 0.9f, 0.5f), Art.Mat(Cloth));
            life.actorFire = Art.Particles("ActorFire", life.actor, Vector3.up);
            life.actorLight = Art.Lamp("ActorLight", LightType.Point, Vector3.zero, 0f, new Color(1f, 0.6f, 0.3f));
            // SetParent with false keeps the local position, so the light is then moved to 2 m
            // above the actor's origin.
            life.actorLight.transform.SetParent(life.actor, false);
            life.actorLight.transform.localPosition = Vector3.up * 2f;
            // The actor, the heaven props and the hell crowd are each built and then deactivated,
            // so the scene opens with none of them showing.
            life.actor.gameObject.SetActive(false);

            life.heavenProps = new GameObject("HeavenProps");
            Art.Piece("Plinth", PrimitiveType.Cube, life.heavenProps.transform, new Vector3(3f, 0.5f, 5f), Vector3.one, Art.Mat(Color.white));
            life.bread = Art.Piece("Bread", PrimitiveType.Sphere, life.heavenProps.transform, new Vector3(3f, 1.15f, 5f), new Vector3(0.4f, 0.25f, 0.3f), Art.Mat(Wood)).transform;
            life.heavenProps.SetActive(false);

            life.hellCrowd = new GameObject("HellCrowd");
            var crowd = Art.Controller(new[] { "Idle", "Cower", "Pray" });
            for (int i = 0; i < 6; i++)
            {
                var soul = new GameObject("Soul").transform;
                soul.SetParent(life.hellCrowd.transform, false);
                // Six souls stand 3 m apart, from x -7.5 to x 7.5 at z 9. Each has an animator
                // with Idle, Cower and Pray, and none has a body mesh.
                soul.localPosition = new Vector3(-7.5f + i * 3f, 0f, 9f);
                Art.Animated(soul, crowd);
            }
            life.hellCrowd.SetActive(false);

            // The scene starts on the limbo track, with the heaven and hell tracks loaded
            // alongside it.
            Art.Music("limbo", "limbo", "heaven", "hell");
            Art.Sfx(Art.SfxIds.ToArray());
        }

        // ---------------------------------------------------------------- the player rig

        /// <summary>Zhdan as GameSetup built him: movement, combat, fuel, camera rig, fists, body and fire.</summary>
        public static GameObject Player(Vector3 position, float yaw)
        {
            var root = new GameObject("Zhdan");
            root.transform.SetPositionAndRotation(position, Quaternion.Euler(0f, yaw, 0f));
            // The 1.8 m CharacterController, centred 0.9 m up, matches the capsules used for
            // enemies and villagers.
            var controller = root.AddComponent<CharacterController>();
            controller.radius = 0.4f;
            controller.height = 1.8f;
            controller.center = new Vector3(0f, 0.9f, 0f);
            root.AddComponent<ZhdanInput>();
            root.AddComponent<ZhdanMovement>();
            root.AddComponent<ZhdanFuel>();
            var combat = root.AddComponent<ZhdanCombat>();
            root.AddComponent<FirstPersonLook>();
            var view = root.AddComponent<ZhdanCameraMode>();
            root.AddComponent<ZhdanSfx>().fireLoop = Art.Silence("fire_loop", 3f);
            root.AddComponent<CombatHud>();
            root.AddComponent<ZhdanAnimator>();
            var fire = root.AddComponent<ZhdanFireVfx>();
            root.AddComponent<ZhdanFireLight>();

            var pivot = new GameObject("CameraPivot").transform;
            pivot.SetParent(root.transform, false);
            // The pivot at 1.62 m is both the camera's parent and the aim source for combat, so
            // aiming starts from the point where the camera sits.
            pivot.localPosition = new Vector3(0f, 1.62f, 0f);
            combat.aimSource = pivot;
            var cam = Art.Cam("Camera", pivot, true);
            cam.gameObject.AddComponent<ZhdanCameraFx>();
            cam.gameObject.AddComponent<MangaGloom>();
            var arms = cam.gameObject.AddComponent<ZhdanArmsView>();

            var skin = Art.Mat(new Color(0.85f, 0.75f, 0.65f));
            var sleeve = Art.Mat(Cloth);
            var viewModel = new GameObject("ViewModel").transform;
            viewModel.SetParent(cam.transform, false);
            // The two fist targets are empty transforms shared by the fists view and the arms
            // view.
            var fists = viewModel.gameObject.AddComponent<ZhdanFistsView>();
            fists.leftFist = new GameObject("FistTargetL").transform;
            fists.rightFist = new GameObject("FistTargetR").transform;
            fists.leftFist.SetParent(viewModel, false);
            fists.rightFist.SetParent(viewModel, false);
            arms.leftTarget = fists.leftFist;
            arms.rightTarget = fists.rightFist;
            var cube = new Vector3(0.1f, 0.3f, 0.1f);
            // All six first-person pieces start at the view model's origin; only their size and
            // material are set here.
            arms.upperLeft = Art.Piece("FP_UpperL", PrimitiveType.Cube, viewModel, Vector3.zero, cube, sleeve).transform;
            arms.forearmLeft = Art.Piece("FP_ForeL", PrimitiveType.Cube, viewModel, Vector3.zero, cube, sleeve).transform;
            arms.fistLeft = Art.Piece("FP_FistL", PrimitiveType.Cube, viewModel, Vector3.zero, Vector3.one * 0.1f, skin).transform;
            arms.upperRight = Art.Piece("FP_UpperR", PrimitiveType.Cube, viewModel, Vector3.zero, cube, sleeve).transform;
            arms.forearmRight = Art.Piece("FP_ForeR", PrimitiveType.Cube, viewModel, Vector3.zero, cube, sleeve).transform;
            arms.fistRight = Art.Piece("FP_FistR", PrimitiveType.Cube, viewModel, Vector3.zero, Vector3.one * 0.1f, skin).transform;

            var body = new GameObject("Body").transform;
            body.SetParent(root.transform, false);
            var animator = body.gameObject.AddComponent<Animator>();
            // The controller has two state groups: the movement states named by ZhdanAnimator's
            // constants and the six attack names. It also takes the same three float names as the
            // menu hero.
            animator.runtimeAnimatorController = new RuntimeAnimatorController(new[]
            {
                new[] { ZhdanAnimator.Locomotion, ZhdanAnimator.Air, ZhdanAnimator.Slide, ZhdanAnimator.Dash, ZhdanAnimator.Slam },
                new[] { "Jab_L", "Jab_R", "Hook_R", "Heavy", "DashStrike", "Uppercut" },
            }, "Speed", "VSpeed", "LocoRate");
            var torso = Art.Piece("Torso", PrimitiveType.Capsule, body, new Vector3(0f, 0.9f, 0f), new Vector3(0.8f, 0.9f, 0.55f), sleeve);
            var head = Art.Piece("Head", PrimitiveType.Sphere, body, new Vector3(0f, 1.65f, 0f), Vector3.one * 0.3f, skin);
            var handL = Art.Piece("HandL", PrimitiveType.Cube, body, new Vector3(-0.45f, 1f, 0.2f), Vector3.one * 0.12f, skin);
            var handR = Art.Piece("HandR", PrimitiveType.Cube, body, new Vector3(0.45f, 1f, 0.2f), Vector3.one * 0.12f, skin);
            var chest = new GameObject("ChestPoint").transform;
            chest.SetParent(body, false);
            chest.localPosition = new Vector3(0f, 1.3f, 0.3f);

            // The torso and head are listed as body renderers, the hands on the body as
            // third-person only, and the six view-model pieces as first-person only.
            view.bodyRenderers = new[] { torso.GetComponent<Renderer>(), head.GetComponent<Renderer>() };
            view.thirdPersonOnly = new[] { handL.GetComponent<Renderer>(), handR.GetComponent<Renderer>() };
            view.firstPersonOnly = Array.ConvertAll(new[] { arms.upperLeft, arms.forearmLeft, arms.fistLeft, arms.upperRight, arms.forearmRight, arms.fistRight },
                t => t.GetComponent<Renderer>());
            view.viewModel = viewModel;
            view.viewModelFirstPersonParent = cam.transform;
            // The view model has two possible parents: the camera, and ChestPoint, which sits 1.3
            // m up and 0.3 m forward on the body.
            view.viewModelThirdPersonParent = chest;

            fire.fpFistLeft = arms.fistLeft;
            fire.fpFistRight = arms.fistRight;
            fire.bodyPoints = new[] { chest, torso.transform, head.transform, handL.transform, handR.transform };
            // The weights pair with bodyPoints by index, so both arrays hold five entries: the
            // chest and torso weigh 2, and the head and both hands weigh 1.
            fire.bodyWeights = new[] { 2f, 2f, 1f, 1f, 1f };
            fire.handLeft = handL.transform;
            fire.handRight = handR.transform;
            fire.head = head.transform;
            var flame = Art.Mat(new Color(1f, 0.48f, 0.1f));
            // All seven flame slots share one Material instance, and smoke and scorch share
            // another, so a change to one slot's material shows in the others.
            fire.flameFlipbook = fire.smallFlameFlipbook = fire.tongues = fire.sparks = fire.burst = fire.trace = fire.rings = flame;
            fire.smoke = fire.scorch = Art.Mat(new Color(0.23f, 0.2f, 0.19f));
            // This call comes last, once every component and field above is in place.
            GameBalance.Apply(root);
            return root;
        }
    }
}
