/*
 * Drives one networked first-person player avatar. On the owning client it reads input each frame
 * to move, look, switch items, shoot with raycasts, reload, aim down sights, interact and
 * regenerate health, and it pushes the results to the HUD. On other clients it only keeps the
 * nametag, outline, footsteps and whatever Photon RPCs arrive. Awake and Start split the object by
 * ownership: remote copies lose physics and cameras, while the owner gets room settings, upgrades
 * and its skin. Damage enters through OnTakeDamage, is broadcast as RPC_TakeDamage and applied
 * only on the owner, which then runs HealthUpdate and, at zero health, Die. Per-item ammo,
 * cooldown and spread live on the Item objects, and EnableItem is the only method that changes
 * itemIndex.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PlayerController : MonoBehaviour, IDamagable
{
    [Header("Local References")]
    [SerializeField] private GameObject cameraHolder;
    [SerializeField] private GameObject playerCanvas;
    [SerializeField] private Camera cam;
    [SerializeField] private TMPro.TMP_Text usernameText;
    [SerializeField] private GameObject rainEffects;
    [SerializeField] private GameObject spotLight;
    /// <summary>
    /// Ordered item list. itemIndex points into it, and the same order drives the "item1".."itemN"
    /// keys, the HUD icons and RPC_EnableItem.
    /// </summary>
    [SerializeField] private Item[] items;
    /// <summary>
    /// Objects that only the owning client keeps; Awake destroys them on every other copy.
    /// </summary>
    [SerializeField] private GameObject[] deactivateIfNotOwner;
    [SerializeField] private Crosshair crosshair;
    [SerializeField] private Renderer renderer;
    [SerializeField] private Renderer outlineThroughWallsRenderer;
    [SerializeField] private Renderer outlineRenderer;

    [Header("Outside References")]
    [SerializeField] private GameObject deathCameraPrefab;

    [Header("Parameters")]
    [SerializeField] private float smoothTime;
    [SerializeField] private float animationSmoothTime;

    int itemIndex;

    /// <summary>
    /// Base value of each stat. Upgrades, damage, regen and ChangeStat alter the modifiers. Lookups
    /// use these exact string keys, so an unlisted name throws KeyNotFoundException from the
    /// dictionary indexer.
    /// </summary>
    Dictionary<string, StatInfo> stats = new Dictionary<string, StatInfo>()
    {
        { "health", new StatInfo(100) },
        { "maxHealth", new StatInfo(100) },
        { "walkSpeed", new StatInfo(5f) },
        { "runSpeed", new StatInfo(9f) },
        { "jumpForce", new StatInfo(5) },
        { "fireRate", new StatInfo(1) },
        { "knockbackGive", new StatInfo(0) },
    };

    float verticalLookRotation;
    float currentMoveSpeed;
    Vector3 moveAmount;
    Vector3 smoothMoveVelocity;
    bool grounded;
    bool toJump;
    /// <summary>
    /// Public so other components can read whether the owner is aiming; only ADS and StopADS change
    /// it.
    /// </summary>
    [HideInInspector] public bool ads;
    bool reloading;
    bool sprinting;
    bool dead;

    /// <summary>
    /// Current total spread, rebuilt every owner frame in Update and read by Fire and the
    /// crosshair.
    /// </summary>
    [HideInInspector] public float bulletSpread;
    IInteractable lastInteractable;
    bool wasInteractable;

    Rigidbody rb;
    PhotonView PV;
    PhotonPlayer photonPlayer;

    Animator anim;
    AudioManager am;

    /// <summary>
    /// This object's own IDamagable, kept so that Fire can skip raycast hits on the shooter.
    /// </summary>
    IDamagable myDamagable;
    float lastTimeTookDamage;
    float nextTimeToRegen;
    /// <summary>
    /// Regen adds regenAmount health every regenInterval seconds once 5 seconds have passed without
    /// damage.
    /// </summary>
    readonly int regenAmount = 10;
    readonly float regenInterval = 0.5f;
    float lastTimeGrounded;
    float lastTimeJumped;
    float lastTimePulledOutItem;
    /// <summary>
    /// -1 marks damage with no player source; RPC_TakeDamage and Die treat it as a self or world
    /// death.
    /// </summary>
    int lastDamagerID = -1;
    string lastDamagerDeathSpriteName = "";

    Vector3 lastPos;
    /// <summary>
    /// Distance walked since the last footstep sound; a step plays each time it reaches
    /// footstepInterval while grounded.
    /// </summary>
    float footstepDistance;
    readonly float footstepInterval = 1f;

    /// <summary>
    /// Handle kept so CancelReload can stop a shell-by-shell reload part way.
    /// </summary>
    Coroutine individualReloadCoroutine;

    List<ItemIcon> itemIcons = new List<ItemIcon>();

    int crosshairIndex;
    StressReceiver stressReceiver;

    /// <summary>
    /// Knockback velocity added on top of walking in FixedUpdate and decayed there every physics
    /// step.
    /// </summary>
    Vector3 constantForce = Vector3.zero;

    void Awake()
    {
        rb = GetComponent<Rigidbody>();
        PV = GetComponent<PhotonView>();

        anim = GetComponent<Animator>();
        am = GetComponent<AudioManager>();
        stressReceiver = GetComponentInChildren<StressReceiver>();
        myDamagable = GetComponent<IDamagable>();

        // The owner loses its floating nametag canvas and its body mesh so neither blocks the
        // first-person view, and its AudioManager becomes the main one.
        if (PV.IsMine)
        {
            Destroy(playerCanvas);

            renderer.enabled = false;

            am.SetAsMain();
        }
        else
        {
            // Remote copies are moved by network sync, so they drop the Rigidbody, every camera
            // and all owner-only objects.
            Destroy(rb);

            crosshair.container.SetActive(false);
            foreach (Camera camera in GetComponentsInChildren<Camera>(true))
            {
                Destroy(camera.gameObject);
            }
            foreach (GameObject go in deactivateIfNotOwner)
            {
                Destroy(go);
            }
        }
    }

    void Start()
    {
        // The first instantiation datum is the view ID of the PhotonPlayer that spawned this
        // avatar; Die, Fire and RPC_TakeDamage all depend on this link.
        photonPlayer = PhotonView.Find((int)PV.InstantiationData[0]).GetComponent<PhotonPlayer>();

        if (!PV.IsMine)
        {
            usernameText.text = PV.Owner.NickName;

            // In team modes, teammates get the outline that shows through walls and enemies get
            // the plain outline, both tinted with the owner's team colour.
            if (RoomSettingsManager.Instance.GetGameModeInfo().teams)
            {
                usernameText.color = RoomSettingsManager.Instance.GetGameModeInfo().teamColors[(int)PV.Owner.CustomProperties["team"]];

                if ((int)PV.Owner.CustomProperties["team"] == (int)PhotonNetwork.LocalPlayer.CustomProperties["team"])
                {
                    outlineThroughWallsRenderer.gameObject.SetActive(true);
                    outlineThroughWallsRenderer.material.SetColor("_OutlineColor", RoomSettingsManager.Instance.GetGameModeInfo().teamColors[(int)PV.Owner.CustomProperties["team"]]);
                }
                else
                {
                    outlineRenderer.gameObject.SetActive(true);
                    outlineRenderer.material.SetColor("_OutlineColor", RoomSettingsManager.Instance.GetGameModeInfo().teamColors[(int)PV.Owner.CustomProperties["team"]]);
                }
            }
        }
        else
        {
            for (int i = 0; i < items.Length; i++)
            {
                // The room ammo multiplier scales the loaded ammo up with a ceiling, and the
                // reserve never ends below its base. For example, with a multiplier of 0.5 a gun
                // with 30 loaded and 90 reserve gets 15 loaded, and the reserve stays 90 because
                // ceil(45) is lower.
                items[i].ammo = Mathf.CeilToInt(items[i].ammo * RoomSettingsManager.Instance.GetFloatRoomSetting("rs.ammoMultiplier"));
                items[i].totalAmmo = Mathf.Max(Mathf.CeilToInt(items[i].totalAmmo * RoomSettingsManager.Instance.GetFloatRoomSetting("rs.ammoMultiplier")), items[i].totalAmmo);
            }
            // Only upgrade keys that match a stat name are applied; any other keys are ignored.
            foreach (KeyValuePair<string, float> kvp in UpgradeManager.Instance.GetUpgradeModifiers())
            {
                if (stats.ContainsKey(kvp.Key))
                {
                    stats[kvp.Key].SetModifier(kvp.Value);
                }
            }

            InitializeItemIcons();

            if (DeathCameraController.Instance)
            {
                Destroy(DeathCameraController.Instance.gameObject);
            }

            // Moves every child of each item onto layer 12.
            for (int i = 0; i < items.Length; i++)
            {
                SetLayerFromRoot(items[i].gameObject, 12);
            }

            // A skin index of -1 means a URL skin. AllBuffered makes Photon replay the RPC to
            // players who join later, so they also see this skin.
            if (SkinManager.Instance.GetSkinIndex() == -1) // Custom skin
            {
                PV.RPC("RPC_AssignCustomSkin", RpcTarget.AllBuffered, SkinManager.Instance.GetSkinURL());
            }
            else
            {
                PV.RPC("RPC_AssignSkin", RpcTarget.AllBuffered, SkinManager.Instance.GetSkinIndex());
            }

            // Forcing item 0 runs the full equip path even though itemIndex already starts at 0;
            // it fills the crosshair, ammo text and icons.
            EnableItem(0, true);
            HealthUpdate(false);
            AmmoUpdate();

            foreach (Camera camera in GetComponentsInChildren<Camera>(true))
            {
                camera.backgroundColor = WorldInfo.Instance.backgroundColor;
            }

            if (WorldInfo.Instance.raining)
            {
                rainEffects.SetActive(true);
            }

            cam.fieldOfView = (float)SettingsManager.Instance.properties["defaultFOV"];
        }
    }

    void Update()
    {
        // Footsteps run on every copy, so remote players are heard walking too.
        footstepDistance += Vector3.Distance(transform.position, lastPos);
        if (grounded && footstepDistance >= footstepInterval)
        {
            am.Play("footstep");
            footstepDistance = 0;
        }
        lastPos = transform.position;

        // Everything below needs owner input, the camera and the Rigidbody, which remote copies do
        // not have.
        if (!PV.IsMine)
        {
            return;
        }

        #region Camera Link
        // Eases the FOV toward the default plus the item's ADS change, at a rate of 15 per second
        // of frame time.
        cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, (float)SettingsManager.Instance.properties["defaultFOV"] + (ads ? items[itemIndex].info.adsFOVChange : 0), Time.deltaTime * 15);
        #endregion

        #region Movement/Look
        var moveDir = Vector3.zero;
        // While a menu or the player has focus, input is ignored and movement eases to a stop.
        if (FocusManager.Focused || FocusManager.PlayerFocused)
        {
            moveAmount = Vector3.SmoothDamp(moveAmount, Vector3.zero, ref smoothMoveVelocity, smoothTime);
        }
        else
        {
            // Look
            transform.Rotate(Vector3.up * Input.GetAxisRaw("Mouse X") * ((ads && items[itemIndex].info.useScopedMouseSensitivity) ? (float)SettingsManager.Instance.properties["scopedMouseSensitivity"] : (float)SettingsManager.Instance.properties["mouseSensitivity"]) * Time.timeScale);
            verticalLookRotation += Input.GetAxisRaw("Mouse Y") * ((ads && items[itemIndex].info.useScopedMouseSensitivity) ? (float)SettingsManager.Instance.properties["scopedMouseSensitivity"] : (float)SettingsManager.Instance.properties["mouseSensitivity"]) * Time.timeScale;
            verticalLookRotation = Mathf.Clamp(verticalLookRotation, -90, 90);
            // The pitch is clamped to plus or minus 90 degrees so the camera cannot flip over.
            cameraHolder.transform.localEulerAngles = Vector3.left * verticalLookRotation;

            // Movement
            moveDir.x = Input.GetAxisRaw("Horizontal");
            moveDir.z = Input.GetAxisRaw("Vertical");
            moveDir.Normalize();

            // Reset relative velocity
            if (moveDir.magnitude > 0)
            {
                // With input present, horizontal Rigidbody velocity is cleared so that steering
                // comes only from MovePosition in FixedUpdate; vertical speed is kept so jumps and
                // falls carry on.
                Vector3 newVel = rb.velocity;
                newVel.x = 0;
                newVel.z = 0;
                rb.velocity = newVel;
            }

            // The target speed is the input direction times the room speed multiplier times the
            // run or walk stat. For example, diagonal input normalised to length 1, a multiplier
            // of 1 and walking at 5 gives a target of 5 units per second, reached smoothly over
            // smoothTime.
            moveAmount = Vector3.SmoothDamp(moveAmount, moveDir * (RoomSettingsManager.Instance.GetFloatRoomSetting("rs.speedMultiplier") * (sprinting ? stats["runSpeed"].GetValue() : stats["walkSpeed"].GetValue())), ref smoothMoveVelocity, smoothTime);

            // Set flashlight
            if (InputManager.Instance.GetButtonDown("flashlight") && WorldInfo.Instance.night)
            {
                PV.RPC("RPC_SetFlashlightState", RpcTarget.All, !spotLight.activeSelf);
            }

            // Scrolling up selects the previous item and scrolling down the next; EnableItem wraps
            // out-of-range indexes.
            if (Input.GetAxisRaw("Mouse ScrollWheel") > 0f)
            {
                EnableItem(itemIndex - 1);
            }
            else if (Input.GetAxisRaw("Mouse ScrollWheel") < 0f)
            {
                EnableItem(itemIndex + 1);
            }

            // The first number key pressed this frame wins.
            for (int i = 0; i < items.Length; i++)
            {
                if (InputManager.Instance.GetButtonDown("item" + (i + 1)))
                {
                    EnableItem(i);
                    break;
                }
            }

            // Jumping is allowed within 0.15 s of the last SetGrounded call, which gives a short
            // grace period after leaving a ledge, and at most once every 0.3 s. The jump itself is
            // applied in FixedUpdate.
            if (InputManager.Instance.GetButton("jump") && Time.time - lastTimeGrounded <= 0.15f && Time.time - lastTimeJumped > 0.3f)
            {
                lastTimeJumped = Time.time;
                toJump = true;
            }

            if (!RoomSettingsManager.Instance.GetBoolRoomSetting("rs.hipfireOnly"))
            {
                if (InputManager.Instance.GetButton("aim") && !reloading && !ads)
                {
                    ADS();
                }
                else if (InputManager.Instance.GetButtonUp("aim") && ads)
                {
                    StopADS();
                }
            }

            // Shooting and reloading are locked for 0.5 s after an item is pulled out.
            if (Time.time - lastTimePulledOutItem >= 0.5f)
            {
                if (InputManager.Instance.GetButton("shoot") && Time.time >= items[itemIndex].nextTimeToUse)
                {
                    // Only Gun items fire. An empty weapon clicks once per press, not every frame
                    // the button is held.
                    if (items[itemIndex].ammo > 0)
                    {
                        if (items[itemIndex].info.type == ItemType.Gun)
                        {
                            Fire();
                        }
                    }
                    else
                    {
                        if (InputManager.Instance.GetButtonDown("shoot"))
                        {
                            am.Play("dry fire");
                        }
                    }
                }

                if (InputManager.Instance.GetButtonDown("reload") && !reloading)
                {
                    Reload();
                }
            }

            if (InputManager.Instance.GetButtonDown("sprint") && !reloading && !ads)
            {
                StartSprinting();
            }
            else if (InputManager.Instance.GetButtonUp("sprint") && sprinting)
            {
                StopSprinting();
            }
        }

        anim.SetFloat("speedX", ads ? moveDir.x * 0.3f * items[itemIndex].info.movementADSAnimationMultiplier : moveDir.x, animationSmoothTime, Time.deltaTime);
        // Vertical Rigidbody speed feeds speedZ so that jumps and falls show in the animation,
        // damped much more while aiming.
        anim.SetFloat("speedZ", (ads ? moveDir.z * 0.2f * items[itemIndex].info.movementADSAnimationMultiplier : moveDir.z) + (rb.velocity.y) * (ads ? 0.01f : 0.2f), animationSmoothTime, Time.deltaTime);
        // Head bob weight is movement speed as a fraction of run speed; for example, walking at 5
        // against a run speed of 9 targets about 0.56, scaled by the item's ADS bob multiplier
        // while aiming.
        anim.SetLayerWeight(1, Mathf.Lerp(anim.GetLayerWeight(1), ((moveAmount.magnitude / stats["runSpeed"].GetValue()) * (ads ? items[itemIndex].info.cameraADSBobMultiplier : 1)), Time.deltaTime * 10));

        // Spread adds current movement, Rigidbody speed capped at 5, the item's base hip or ADS
        // spread and the spread it has built up from shots, then multiplies the sum by the item's
        // movement spread multiplier.
        bulletSpread = ((moveAmount.magnitude + Mathf.Clamp(rb.velocity.magnitude, 0, 5) + (ads ? items[itemIndex].info.adsSpread : items[itemIndex].info.normalSpread) + items[itemIndex].bulletSpread))*items[itemIndex].info.movementSpreadMultiplier;
        UpdateCrosshairGraphics();
        #endregion

        #region Health Regen
        // Example: with 60 of 100 health, regen starts 5 s after the last hit and gives 70, 80, 90
        // and 100 at half-second steps. HealthUpdate trims any excess over max.
        if (Time.time - lastTimeTookDamage >= 5 && Time.time >= nextTimeToRegen && stats["health"].GetValue() < stats["maxHealth"].GetValue())
        {
            stats["health"].ChangeModifier(regenAmount);
            HealthUpdate();
            nextTimeToRegen = Time.time + regenInterval;
        }
        #endregion

        #region Interacting
        bool didInteract = false;
        // Casts from the screen centre up to 3 units. wasInteractable makes the prompt show once
        // on entering and hide once on leaving, instead of every frame.
        var ray = cam.ViewportPointToRay((Vector3.right + Vector3.up) * 0.5f);
        if (Physics.Raycast(ray.origin, ray.direction, out RaycastHit hit, 3f))
        {
            var interactable = hit.collider.GetComponent<IInteractable>();
            if (interactable != null)
            {
                if (!wasInteractable)
                {
                    NotificationManager.Instance.ShowConstantNotification(interactable.GetInteractMessage());
                    wasInteractable = true;
                }

                // Interaction starts only if the target is not already busy. The prompt is
                // refreshed because the message can change once interacting.
                if (InputManager.Instance.GetButtonDown("interact") && !FocusManager.Focused && !interactable.IsInteracting())
                {
                    didInteract = true;
                    interactable.OnInteract();

                    NotificationManager.Instance.ShowConstantNotification(interactable.GetInteractMessage());
                }

                lastInteractable = interactable;
            }
            else
            {
                if (wasInteractable)
                {
                    NotificationManager.Instance.HideConstantNotification();
                    wasInteractable = false;
                }
            }
        }
        else if (wasInteractable)
        {
            NotificationManager.Instance.HideConstantNotification();
            wasInteractable = false;
        }

        // Pressing interact again stops the last interactable even if the player is no longer
        // looking at it. didInteract stops the one just started this frame from being stopped at
        // once.
        if (!didInteract && InputManager.Instance.GetButtonDown("interact") && !FocusManager.Focused && lastInteractable != null && lastInteractable.IsInteracting())
        {
            lastInteractable.OnStopInteract();
            NotificationManager.Instance.ShowConstantNotification(lastInteractable.GetInteractMessage());
        }
        #endregion

        // Falling below y = -20 applies 500 damage locally with no damager, so the death is
        // credited as in RPC_TakeDamage: to the last attacker if within 10 s, otherwise to the
        // world.
        if (transform.position.y <= -20f && !dead)
        {
            RPC_TakeDamage(500, "void", Vector3.zero);
        }
    }

    /// <summary>
    /// Moves the four arms of the active crosshair outward with spread; for example, a spread of 4
    /// puts them 6.5 units from the centre. The aiming crosshair is hidden, so it is left alone.
    /// </summary>
    void UpdateCrosshairGraphics()
    {
        if (!ads) // Only dynamic crosshair when hip firing
        {
            Vector3 leftPos = crosshair.left[crosshairIndex].localPosition;
            leftPos.x = -bulletSpread - 2.5f;
            crosshair.left[crosshairIndex].localPosition = leftPos;
            Vector3 rightPos = crosshair.right[crosshairIndex].localPosition;
            rightPos.x = bulletSpread + 2.5f;
            crosshair.right[crosshairIndex].localPosition = rightPos;
            Vector3 upPos = crosshair.up[crosshairIndex].localPosition;
            upPos.y = bulletSpread + 2.5f;
            crosshair.up[crosshairIndex].localPosition = upPos;
            Vector3 downPos = crosshair.down[crosshairIndex].localPosition;
            downPos.y = -bulletSpread - 2.5f;
            crosshair.down[crosshairIndex].localPosition = downPos;
        }
    }

    /// <summary>
    /// Sets the layer on the root and on every descendant, including inactive ones.
    /// </summary>
    void SetLayerFromRoot(GameObject go, int layerNumber)
    {
        foreach (Transform trans in go.GetComponentsInChildren<Transform>(true))
        {
            trans.gameObject.layer = layerNumber;
        }
    }

    public void PlayFireSound()
    {
    }

    [PunRPC]
    public void RPC_SetFlashlightState(bool on)
    {
        spotLight.SetActive(on);
    }

    /// <summary>
    /// lastTimeGrounded is stamped on every call, whatever the value, and the jump grace window in
    /// Update measures from it.
    /// </summary>
    public void SetGrounded(bool grounded)
    {
        this.grounded = grounded;
        lastTimeGrounded = Time.time;
    }

    void StartSprinting()
    {
        sprinting = true;
    }

    void StopSprinting()
    {
        sprinting = false;
    }

    /// <summary>
    /// Refuses when the reserve is empty or the magazine already holds its room-scaled size.
    /// Otherwise it stops aiming and sprinting, then refills either one round at a time or all at
    /// once after reloadTime.
    /// </summary>
    void Reload()
    {
        if (items[itemIndex].totalAmmo <= 0 || items[itemIndex].ammo == Mathf.CeilToInt(items[itemIndex].info.magazineSize * RoomSettingsManager.Instance.GetFloatRoomSetting("rs.ammoMultiplier")))
        {
            return;
        }

        anim.SetBool("reloading", true);

        reloading = true;
        
        if (ads)
        {
            StopADS();
        }

        if (sprinting)
        {
            StopSprinting();
        }

        if (items[itemIndex].info.individualReload)
        {
            individualReloadCoroutine = StartCoroutine(IndividualReload());
        }
        else
        {
           Invoke(nameof(EndReload), items[itemIndex].info.reloadTime);
        }
    }

    /// <summary>
    /// Adds one round every reloadTime seconds, with the first round after a full interval. It
    /// stops when the magazine is full or the reserve runs out.
    /// </summary>
    IEnumerator IndividualReload()
    {
        float timeToFinishInterval = Time.time + items[itemIndex].info.reloadTime;
        while (items[itemIndex].ammo < Mathf.CeilToInt(items[itemIndex].info.magazineSize * RoomSettingsManager.Instance.GetFloatRoomSetting("rs.ammoMultiplier")))
        {
            if (items[itemIndex].totalAmmo <= 0)
            {
                break;
            }

            if (Time.time >= timeToFinishInterval)
            {
                timeToFinishInterval = Time.time + items[itemIndex].info.reloadTime;

                items[itemIndex].ammo++;
                items[itemIndex].totalAmmo--;

                AmmoUpdate();
            }

            yield return null;
        }

        OnReloadOver();
    }

    /// <summary>
    /// Snaps the view pitch, clears all motion, then tweens position and rotation over 0.5 s with
    /// an ease-out curve.
    /// </summary>
    public void RequestOrientation(Vector3 pos, Quaternion rot, float verticalLookRotation)
    {
        this.verticalLookRotation = verticalLookRotation;
        cameraHolder.transform.localEulerAngles = Vector3.left * verticalLookRotation;
        rb.velocity = Vector3.zero;
        moveAmount = Vector3.zero;

        transform.DOMove(pos, 0.5f).SetEase(Ease.OutExpo);
        transform.DORotate(rot.eulerAngles, 0.5f).SetEase(Ease.OutExpo);
    }

    /// <summary>
    /// The health HUD and death check refresh only for the two health stats.
    /// </summary>
    public void ChangeStat(string statName, float amount)
    {
        stats[statName].ChangeModifier(amount);
        if (statName == "health" || statName == "maxHealth")
        {
            HealthUpdate();
        }
    }

    /// <summary>
    /// Stops whichever reload path is running and restores the non-reloading state without adding
    /// any ammo.
    /// </summary>
    void CancelReload()
    {
        CancelInvoke(nameof(EndReload));
        if (individualReloadCoroutine != null)
        {
            StopCoroutine(individualReloadCoroutine);
        }
        OnReloadOver();
    }

    /// <summary>
    /// Refills to the room-scaled magazine size, capped by all ammo in hand. Example: size 30,
    /// multiplier 1, 5 loaded and 10 in reserve: the target is clamped to 15, the reserve loses 15
    /// - 5 = 10 and the magazine becomes 15.
    /// </summary>
    void EndReload()
    {
        float reloadedAmmo = items[itemIndex].info.magazineSize;
        float multi = reloadedAmmo * RoomSettingsManager.Instance.GetFloatRoomSetting("rs.ammoMultiplier");
        reloadedAmmo = Mathf.CeilToInt(multi);
        reloadedAmmo = Mathf.Clamp(reloadedAmmo, 0, items[itemIndex].ammo + items[itemIndex].totalAmmo);
        items[itemIndex].totalAmmo -= (int)reloadedAmmo - items[itemIndex].ammo;
        items[itemIndex].ammo = Mathf.CeilToInt(reloadedAmmo);
        AmmoUpdate();
        OnReloadOver();
    }

    /// <summary>
    /// Sprinting resumes if the key is still held, because Reload stopped it.
    /// </summary>
    void OnReloadOver()
    {
        anim.SetBool("reloading", false);
        reloading = false;

        if (InputManager.Instance.GetButton("sprint"))
        {
            StartSprinting();
        }
    }

    void FixedUpdate()
    {
        if (!PV.IsMine)
        {
            return;
        }

        // moveAmount is local to the player, so TransformDirection turns it into world space
        // before knockback is added.
        rb.MovePosition(rb.position + (transform.TransformDirection(moveAmount) * Time.fixedDeltaTime + constantForce * Time.fixedDeltaTime));

        // On the ground, once 0.2 s have passed since the last damage, knockback falls to 30% each
        // step; otherwise it keeps 99%. For example, 10 becomes 3 on the ground but 9.9 in the
        // air, so a hit sends the player flying before friction applies.
        if (grounded && Time.time - lastTimeTookDamage > 0.2f)
        {
            constantForce *= 0.3f;
        }
        else
        {
            constantForce *= 0.99f;
        }

        // The vertical speed is only raised to the jump speed, never lowered, so an upward speed
        // already above it is kept.
        if (toJump)
        {
            var vel = rb.velocity;
            if (vel.y < stats["jumpForce"].GetValue() * RoomSettingsManager.Instance.GetFloatRoomSetting("rs.jumpMultiplier"))
            {
                vel.y = stats["jumpForce"].GetValue() * RoomSettingsManager.Instance.GetFloatRoomSetting("rs.jumpMultiplier");
            }
            rb.velocity = vel;
            toJump = false;
        }
    }

    /// <summary>
    /// Icons are created in item order, so icon i matches items[i] in EnableItem.
    /// </summary>
    void InitializeItemIcons()
    {
        foreach (Item i in items)
        {
            GameObject icon = Instantiate(Links.Instance.itemIconPrefab, Links.Instance.itemIconContainer);
            ItemIcon iconScript = icon.GetComponent<ItemIcon>();
            iconScript.AssignItem(i);
            itemIcons.Add(iconScript);
        }
    }

    /// <summary>
    /// Fires one use of the current item: a fired shot cancels any reload, every pellet is raycast,
    /// damage is summed per target, and one round is spent however many pellets there are. Shot,
    /// hit and damage totals accumulate in PlayerPrefs.
    /// </summary>
    void Fire()
    {
        if (reloading)
        {
            CancelReload();
        }

        PlayerPrefs.SetInt("totalShotsFired", PlayerPrefs.GetInt("totalShotsFired") + 1);

        items[itemIndex].nextTimeToUse = Time.time + items[itemIndex].info.useDelay;

        anim.SetTrigger("use");

        stressReceiver.InduceStress(ads ? items[itemIndex].info.adsCameraShake : items[itemIndex].info.cameraShake);

        var damageDealt = new Dictionary<IDamagable, int>();

        bool hitOccurred = false;
        for (int i = 0; i < items[itemIndex].info.shots; i++)
        {
            var shootRay = cam.ViewportPointToRay((Vector3.right + Vector3.up) * 0.5f);
            var newDirection = shootRay.direction;
            // Each pellet's direction is offset by a random point inside a sphere whose radius is
            // the spread times 0.0053.
            Vector3 randomDirection = UnityEngine.Random.insideUnitSphere * bulletSpread * 0.0053f;
            newDirection.x += randomDirection.x;
            newDirection.y += randomDirection.y;
            newDirection.z += randomDirection.z;
            shootRay.direction = newDirection;

            // Every client plays the pellet's visual effect; hit detection runs only here on the
            // shooter.
            PV.RPC("RPC_Fire", RpcTarget.All, itemIndex, shootRay.direction, i);
            var hits = Physics.RaycastAll(shootRay.origin, shootRay.direction, 500f, items[itemIndex].info.projectileColliderMask);
            // RaycastAll returns hits in no set order, so they are sorted nearest first for the
            // penetration falloff.
            Array.Sort(hits, (x, y) => x.distance.CompareTo(y.distance));
            if (hits.Length != 0)
            {
                // At most the wallbangs room setting plus one hits count per pellet; for example,
                // wallbangs 1 with three hits keeps the nearest two.
                for (int j = 0; j < (hits.Length < RoomSettingsManager.Instance.GetIntRoomSetting("rs.wallbangs") + 1 ? hits.Length : RoomSettingsManager.Instance.GetIntRoomSetting("rs.wallbangs") + 1); j++)
                {
                    if (hits[j].collider.TryGetComponent(out IDamagable damagable))
                    {
                        if (damagable == myDamagable)
                        {
                            continue; // You can't damage yourself
                        }
                        hitOccurred = true;
                        if (damageDealt.ContainsKey(damagable))
                        {
                            // Damage drops with penetration depth by integer division. With damage
                            // 30, the first hit does 30, the second 15 and the third 10. Pellets
                            // on the same target add together so it receives a single
                            // OnTakeDamage.
                            damageDealt[damagable] += items[itemIndex].info.damage / (j + 1);
                        }
                        else
                        {
                            damageDealt.Add(damagable, items[itemIndex].info.damage / (j + 1));
                        }
                    }
                    else
                    {
                        // Surfaces without IDamagable get an impact effect on every client.
                        PV.RPC("RPC_InstantiateBulletHit", RpcTarget.All, itemIndex, hits[j].point, hits[j].normal);
                    }
                }
            }
        }

        items[itemIndex].ammo--;
        // Each shot increases the item's spread, which is added to bulletSpread in Update.
        items[itemIndex].bulletSpread += ads ? items[itemIndex].info.adsBulletSpread : items[itemIndex].info.bulletSpread;

        if (hitOccurred)
        {
            SuccessfulHit();
            PlayerPrefs.SetInt("totalShotsHit", PlayerPrefs.GetInt("totalShotsHit") + 1);

            int totalDamage = 0;

            foreach (var damagable in damageDealt.Keys)
            {
                int dmg = damageDealt[damagable];
                // The shooter's PhotonPlayer view ID is passed as the damager so kills and team
                // checks can find it.
                damagable.OnTakeDamage(dmg, photonPlayer.PV.ViewID, items[itemIndex].info.deathSpriteName, Vector3.zero);

                totalDamage += dmg;
            }

            PlayerPrefs.SetInt("totalDamageGiven", PlayerPrefs.GetInt("totalDamageGiven") + totalDamage);
        }

        // An empty magazine starts a reload by itself; Reload still refuses if the reserve is
        // empty.
        if (!(items[itemIndex].ammo > 0))
        {
            Reload();
        }

        AmmoUpdate();
    }

    [PunRPC]
    void RPC_Fire(int index, Vector3 direction, int particleIndex)
    {
        items[index].Fire(direction, particleIndex);
    }

    /// <summary>
    /// The impact effect is spawned only where the local fancyParticles setting is on, and it is
    /// removed after 8 s.
    /// </summary>
    [PunRPC]
    void RPC_InstantiateBulletHit(int index, Vector3 point, Vector3 normal)
    {
        if ((bool)SettingsManager.Instance.properties["fancyParticles"])
        {
            Destroy(Instantiate(items[index].info.permanentEffectPrefab, point, Quaternion.LookRotation(normal)), 8);
        }
    }

    /// <summary>
    /// Aiming hides the crosshair and cancels sprinting.
    /// </summary>
    void ADS()
    {
        anim.SetBool("ads", true);
        crosshair.container.SetActive(false);
        ads = true;

        if (sprinting)
        {
            StopSprinting();
        }
    }
    /// <summary>
    /// Sprinting resumes if the key is still held.
    /// </summary>
    void StopADS()
    {
        anim.SetBool("ads", false);
        crosshair.container.SetActive(true);
        ads = false;
        if (InputManager.Instance.GetButton("sprint"))
        {
            StartSprinting();
        }
    }

    void SuccessfulHit()
    {
        Links.Instance.successfulHit.Hit();

        am.Play("hit");
    }

    /// <summary>
    /// Any client can call this. The RPC reaches every copy, but only the owner applies the damage.
    /// Arguments are reordered to match the RPC signature.
    /// </summary>
    public void OnTakeDamage(int amount, int damagerID, string deathSpriteName, Vector3 knockback)
    {
        PV.RPC("RPC_TakeDamage", RpcTarget.All, amount, deathSpriteName, knockback, damagerID);
    }

    /// <summary>
    /// Buffered from Start, so every current and later client applies the preset skin and copies
    /// its texture to both outlines.
    /// </summary>
    [PunRPC]
    void RPC_AssignSkin(int index)
    {
        renderer.material = SkinManager.Instance.GetSkin(index).mat;
        outlineRenderer.material.mainTexture = SkinManager.Instance.GetSkin(index).mat.mainTexture;
        outlineThroughWallsRenderer.material.mainTexture = SkinManager.Instance.GetSkin(index).mat.mainTexture;
    }

    /// <summary>
    /// Each receiving client decides from its own allowCustomSkins setting whether to download the
    /// texture.
    /// </summary>
    [PunRPC]
    void RPC_AssignCustomSkin(string url)
    {
        if ((bool)SettingsManager.Instance.properties["allowCustomSkins"])
        {
            StartCoroutine(AssignCustomSkin(url));
        }
    }

    IEnumerator AssignCustomSkin(string url)
    {
        // Start a download of the given URL
        using (UnityWebRequest uwr = UnityWebRequestTexture.GetTexture(url))
        {
            // Wait for download to complete
            yield return uwr.SendWebRequest();

            // Check if there were any errors
            if (uwr.isNetworkError || uwr.isHttpError)
            {
                Debug.Log(uwr.error);
            }
            else
            {
                // Get downloaded texture
                Texture2D texture = DownloadHandlerTexture.GetContent(uwr);

                // Assign texture to renderer's material
                renderer.material.mainTexture = texture;
                outlineRenderer.material.mainTexture = texture;
                outlineThroughWallsRenderer.material.mainTexture = texture;
            }
        }
    }


    /// <summary>
    /// Applies damage on the owner only, after redirecting creditless damage, and drops it when the
    /// game is over, when PVP is disabled and the source is another player, or when the source is a
    /// teammate.
    /// </summary>
    [PunRPC]
    void RPC_TakeDamage(int amount, string deathSpriteName, Vector3 knockback, int damagerID = -1)
    {
        // Damage with no source inside 10 s of a real hit is credited to that last attacker, so
        // pushing someone into the void still counts as a kill.
        if (damagerID == -1 && Time.time - lastTimeTookDamage < 10f)
        {
            damagerID = lastDamagerID;
        }

        if (!PV.IsMine || GameManager.Instance.gameEnded || (RoomSettingsManager.Instance.GetBoolRoomSetting("rs.disablePVP") && damagerID != -1 && damagerID != photonPlayer.PV.ViewID)) // If we have, for some stupid reason, taken damage on someone else's instance, or the game has ended already, or damage isn't allowed
        {
            return;
        }
        // Friendly fire is dropped when the damager view's owner shares the local team; the
        // shooter's own damage passes through to this check.
        if (RoomSettingsManager.Instance.GetGameModeInfo().teams)
        {
            if (photonPlayer.PV.ViewID != damagerID && damagerID != -1)
            {
                PhotonView damagerView = PhotonView.Find(damagerID);
                if (damagerView != null && ((int)PhotonNetwork.LocalPlayer.CustomProperties["team"]) == (int)damagerView.Owner.CustomProperties["team"])
                {
                    return;
                }
            }
        }

        // Any knockback ungrounds the player so it decays at the slower airborne rate in
        // FixedUpdate.
        constantForce += knockback;
        if (knockback.magnitude > 0)
        {
            grounded = false;
        }

        // The room damage multiplier is applied and rounded up; for example, 25 damage at 1.5
        // becomes 38.
        float multi = amount;
        multi *= RoomSettingsManager.Instance.GetFloatRoomSetting("rs.damageMultiplier");
        amount = Mathf.CeilToInt(multi);
        PlayerPrefs.SetInt("totalDamageTaken", PlayerPrefs.GetInt("totalDamageTaken") + amount);
        stats["health"].ChangeModifier(-amount);
        lastTimeTookDamage = Time.time;
        lastDamagerDeathSpriteName = deathSpriteName;
        lastDamagerID = damagerID;

        HealthUpdate();
    }

    /// <summary>
    /// At zero or below, health is set to zero and Die runs; above max, the health modifier is set
    /// to maxHealth's modifier. Either way the post-processing and health display get the new
    /// value.
    /// </summary>
    void HealthUpdate(bool animate = true)
    {
        if (stats["health"].GetValue() <= 0)
        {
            stats["health"].SetValueToZero();
            Die();
        }
        else if (stats["health"].GetValue() > stats["maxHealth"].GetValue())
        {
            stats["health"].SetModifier(stats["maxHealth"].modifier);
        }
        DynamicPostProcessing.Instance.OnPlayerHealthChanged(stats["health"].GetValue());
        HealthDisplay.Instance.UpdateHealth(stats["health"].GetValue(), stats["maxHealth"].GetValue(), animate);
    }

    /// <summary>
    /// Shows the current item's loaded and reserve ammo.
    /// </summary>
    void AmmoUpdate()
    {
        Links.Instance.ammoText.text = items[itemIndex].ammo.ToString();
        Links.Instance.totalAmmoText.text = items[itemIndex].totalAmmo.ToString();
    }

    /// <summary>
    /// Runs once per life on the owner. It stops any interaction, picks the death message and
    /// camera from lastDamagerID, clears the item icons, spawns death effects on every client and
    /// hands off to PhotonPlayer.Die.
    /// </summary>
    void Die()
    {
        if (GameManager.Instance.gameEnded || dead)
        {
            return;
        }

        if (lastInteractable != null && lastInteractable.IsInteracting())
        {
            lastInteractable.OnStopInteract();
            NotificationManager.Instance.HideConstantNotification();
        }

        dead = true;
        // Self damage and sourceless damage both count as a world death and use the world camera.
        if (lastDamagerID == photonPlayer.PV.ViewID || lastDamagerID == -1)
        {
            photonPlayer.BroadcastWorldDeathMessage(lastDamagerDeathSpriteName);
            Links.Instance.deathTitleText.text = "You Killed Yourself";

            WorldInfo.Instance.worldCam.gameObject.SetActive(true);
        }
        else
        {
            // If the damager's view is gone, the kill goes to no one and a world death message is
            // broadcast instead.
            PhotonView damagerView = PhotonView.Find(lastDamagerID);
            if (damagerView)
            {
                PhotonPlayer damager = damagerView.GetComponent<PhotonPlayer>();
                Links.Instance.deathTitleText.text = $"Killed by {damagerView.Owner.NickName}";

                damager.GetKill(PhotonNetwork.LocalPlayer, lastDamagerDeathSpriteName);

                if (damager == null || damager.avatar == null)
                {
                    WorldInfo.Instance.worldCam.gameObject.SetActive(true);
                }
                else
                {
                    // The death camera follows the killer's avatar and is destroyed after 5 s.
                    GameObject deathCamera = Instantiate(deathCameraPrefab, cameraHolder.transform.position, cameraHolder.transform.rotation);
                    deathCamera.GetComponent<DeathCameraController>().AssignTarget(damager.avatar.transform);
                    Destroy(deathCamera, 5);
                }
            }
            else // If the photonview is null, (for example a user disconnected) it means the world killed the player
            {
                photonPlayer.BroadcastWorldDeathMessage("unknown");
                Links.Instance.deathTitleText.text = "You Died";

                WorldInfo.Instance.worldCam.gameObject.SetActive(true);
            }
        }

        while (itemIcons.Count > 0)
        {
            Destroy(itemIcons[0].gameObject);
            itemIcons.RemoveAt(0);
        }

        // The death effect index comes from the dying player's own skin settings, so every client
        // spawns the same effect.
        PV.RPC("RPC_SpawnDeathEffects", RpcTarget.All, SkinManager.Instance.GetDeathEffectIndex());

        photonPlayer.Die();
    }

    /// <summary>
    /// Spawned only where fancyParticles is on; it takes the body texture so that it matches the
    /// skin, including a downloaded one.
    /// </summary>
    [PunRPC]
    void RPC_SpawnDeathEffects(int index)
    {
        if ((bool)SettingsManager.Instance.properties["fancyParticles"])
        {
            GameObject deathEffect = Instantiate(SkinManager.Instance.GetDeathEffect(index).prefab, transform.position, transform.rotation);
            deathEffect.GetComponent<PlayerDeathEffect>()?.AssignTexture(renderer.material.mainTexture);
            Destroy(deathEffect, 5);
        }
    }

    /// <summary>
    /// Wraps the index into range and, unless it is unchanged and not forced, switches items.
    /// Switching cancels any reload, tells every client to swap the graphics, updates the
    /// crosshair, ammo text and icon highlight, and starts the 0.5 s use lockout.
    /// </summary>
    void EnableItem(int index, bool force = false)
    {
        // Wrapping: with 3 items, -1 becomes 2 and 3 becomes 0.
        if (index >= items.Length)
        {
            index = 0;
        }
        else if (index < 0)
        {
            index = items.Length - 1;
        }

        if (itemIndex != index || force)
        {
            itemIndex = index;

            if (reloading)
            {
                CancelReload();
            }

            PV.RPC("RPC_EnableItem", RpcTarget.All, index);

            // The item's crosshair type enum, cast to int, chooses which entry of each crosshair
            // arm array is shown.
            crosshairIndex = (int)items[index].info.crosshairType;
            CrosshairUpdate();

            AmmoUpdate();

            for (int i = 0; i < itemIcons.Count; i++)
            {
                itemIcons[i].SetSelectedState(i == index);
            }

            anim.SetTrigger("enter");
            lastTimePulledOutItem = Time.time;
        }
    }

    /// <summary>
    /// Shows only the chosen item's graphics and sets each item's animation layers to 1 or 0; items
    /// are handled in array order.
    /// </summary>
    [PunRPC]
    void RPC_EnableItem(int index)
    {
        int i = 0;

        foreach (var item in items)
        {
            if (i == index)
            {
                item.graphics.SetActive(true);
                foreach (var layer in item.info.animationLayers)
                {
                    anim.SetLayerWeight(layer, 1);
                }
            }
            else
            {
                item.graphics.SetActive(false);
                foreach (var layer in item.info.animationLayers)
                {
                    anim.SetLayerWeight(layer, 0);
                }
            }
            i++;
        }
    }

    /// <summary>
    /// Activates, in each of the four arm arrays, only the entry at crosshairIndex and deactivates
    /// the rest.
    /// </summary>
    void CrosshairUpdate()
    {
        for (int i = 0; i < crosshair.left.Length; i++)
        {
            if (i == crosshairIndex)
            {
                crosshair.left[i].gameObject.SetActive(true);
            }
            else
            {
                crosshair.left[i].gameObject.SetActive(false);
            }
        }

        for (int i = 0; i < crosshair.left.Length; i++)
        {
            if (i == crosshairIndex)
            {
                crosshair.right[i].gameObject.SetActive(true);
            }
            else
            {
                crosshair.right[i].gameObject.SetActive(false);
            }
        }

        for (int i = 0; i < crosshair.left.Length; i++)
        {
            if (i == crosshairIndex)
            {
                crosshair.up[i].gameObject.SetActive(true);
            }
            else
            {
                crosshair.up[i].gameObject.SetActive(false);
            }
        }

        for (int i = 0; i < crosshair.left.Length; i++)
        {
            if (i == crosshairIndex)
            {
                crosshair.down[i].gameObject.SetActive(true);
            }
            else
            {
                crosshair.down[i].gameObject.SetActive(false);
            }
        }
    }
}
