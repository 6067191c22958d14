/*
 * Runs one networked hurricane in a Photon multiplayer game. The owner's copy moves the storm and
 * shifts the three earth copies ("/earth", "/earth_west", "/earth_east") so the map seems to wrap
 * around. It also keeps a list of overlapping clouds, land and other storms, and feeds their
 * effect into addWindSpeed, which grows the storm while slowing its spin and movement.
 * OnPhotonSerializeView sends posInEarth and windSpeed; other clients store them in netPosition
 * and, through setWindSpeed, netScaleX, and Update glides their copy toward those values. RPCs
 * share the fighting flag, death and the hide skill with every client.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
 
public class HurcUpdate : MonoBehaviour 
{
    #region 控制参数
    /// <summary>
    /// Sizes and speeds come in two bands. Wind from HURC_WINDS_MIN to HURC_WINDS_OVER maps MIN to
    /// OVER size, and MAX to OVER spin and move speed. Wind from OVER up to HURC_WINDS_MAX maps
    /// OVER to MAX size and OVER to MIN speed, so stronger storms grow and slow down.
    /// </summary>
    public static float HURC_MIN_SIZE = 0.2f;//大小和速度的上下限
    public static float HURC_OVER_SIZE = 2.6f;
    public static float HURC_MAX_SIZE = 7f;
    public static float HURC_MIN_MSPEED = 0.02f;
    public static float HURC_OVER_MSPEED = 0.04f;
    public static float HURC_MAX_MSPEED = 0.05f;
    public static float HURC_MIN_RSPEED = 5f;
    public static float HURC_OVER_RSPEED = 10f;
    public static float HURC_MAX_RSPEED = 20f;

    /// <summary>
    /// Wind floor: addWindSpeed ends the owner's game when the wind reaches it, and a fighting
    /// opponent at or below it counts as a kill in Update.
    /// </summary>
    public static float HURC_WINDS_GONE = 25f;
    public static float HURC_WINDS_MIN = 30f;
    /// <summary>
    /// Each threshold from here to CAT5 is the inclusive lower bound of the name getCategoryName
    /// returns.
    /// </summary>
    public static float HURC_WINDS_TS = 39f;//tropical storm 
    public static float HURC_WINDS_CAT1 = 74f;//category 1
    public static float HURC_WINDS_CAT2 = 96f;
    public static float HURC_WINDS_CAT3 = 111f;
    public static float HURC_WINDS_CAT4 = 130f;
    public static float HURC_WINDS_CAT5 = 157f;
    /// <summary>
    /// Boundary between the two scaling bands, and the wind speed that puts the HUD indicator at
    /// the full panel width.
    /// </summary>
    public static float HURC_WINDS_OVER = 200f;
    /// <summary>
    /// Wind cap: once addWindSpeed reaches it, the method returns before updating the HUD or scale.
    /// </summary>
    public static float HURC_WINDS_MAX = 9999f;
 
    public float rotateSpeed { get; set; }//旋转速度
    public float moveSpeed { get; set; }//移动速度
    /// <summary>
    /// A positive value makes Update translate the storm. Zero lets it coast toward slowdownPos.
    /// </summary>
    public float moveSpeedScale { get; set; }
    public Vector3 moveDirection { get; set; }//移动方向

    /// <summary>
    /// Last posInEarth received from the owner. A zero vector stands for nothing received yet in
    /// the first remote update.
    /// </summary>
    public Vector3 netPosition { get; set; }//net pos save
    /// <summary>
    /// Size derived by setWindSpeed from the received wind speed. Zero means no data has arrived
    /// yet.
    /// </summary>
    public float netScaleX { get; set; }//net scale save

    protected GameObject earth;
    protected GameObject earthWest;
    protected GameObject earthEast;

    public GameObject preLabelName;//名字
    protected Transform labelName;

    /// <summary>
    /// Remote copies stay hidden while this is true, and are revealed on the first non-zero network
    /// data.
    /// </summary>
    protected bool isFirstNetUpdate;
    /// <summary>
    /// needSlowdown and slowdownPos let the owner's storm glide a short distance after movement
    /// stops.
    /// </summary>
    protected bool needSlowdown;
    protected Vector3 slowdownPos;
    #endregion

    #region HUD
    private Text mphText;//mph数值
    private Text catText;//风暴等级
    private Image hudbgImage;//HUD黑底
    private GameObject indcImage;//指针
    /// <summary>
    /// Panel width used to place the indicator at hudWidth * windSpeed / HURC_WINDS_OVER.
    /// </summary>
    private float hudWidth;
    #endregion
    
    /// <summary>
    /// Set from instantiation data. North storms flip the texture vertically and spin about the
    /// opposite axis.
    /// </summary>
    public bool isInitNorth { get; set; }//是否在赤道北侧
    public int hurcNO { get; set; }//编号
    public PhotonView photonView;

    #region 基本参数
    protected MainManager mainManager;
    /// <summary>
    /// For remote copies, the x from the last reparenting. Comparing its sign with the current x
    /// detects a crossing of x = 0.
    /// </summary>
    protected float initPosX;

    public float windSpeed { get; set; }//风速
    /// <summary>
    /// Seconds since the last particle and category refresh, which Update runs at most once per
    /// second.
    /// </summary>
    protected float psuTimestamp;
    protected float lastScaleX;
    #endregion

    #region 变量
    public Color hudbgColorNormal;//状态1\2\3
    public Color hudbgColorGreen;
    public Color hudbgColorRed;
    public Color myColor;

    protected bool isGameOver;

    protected ParticleSystem wavePS;
    #endregion

    #region 技能
    /// <summary>
    /// Axis for the per-frame spin, either up or down depending on hemisphere.
    /// </summary>
    protected Vector3 rotateDirection;

    public Color buttonSkillNormalColor;
    public Color buttonSkillActiveColor;

    private GameObject buttonSkillHide;
    private GameObject buttonSkillSprint;

    public bool isSkillHide { get; set; }
    public bool isSkillSprint { get; set; }
    /// <summary>
    /// Multiplier on the owner's per-frame translation: 3 right after a sprint, then decaying back
    /// to 1.
    /// </summary>
    public float skillSprintScale { get; set; }

    #endregion

    /// <summary>
    /// Owner's position expressed relative to the middle earth copy. This is what gets sent to
    /// other clients.
    /// </summary>
    public Vector3 posInEarth { get; set; }

    /// <summary>
    /// GameObjects tagged cloud, hurricane or land that currently overlap the owner's storm.
    /// Triggers fill it only on the owner, and Update prunes entries that were destroyed.
    /// </summary>
    protected ArrayList objList = new ArrayList();

    /// <summary>
    /// Set on every client through the hurcTrigger RPC. It stays true while the owner's storm
    /// overlaps at least one other hurricane.
    /// </summary>
    public bool isFighting { get; set; }

    private float timeCountStuff;
    /// <summary>
    /// Throttles the collision sound in OnTriggerStay to roughly one play per 0.06 s of overlap.
    /// </summary>
    private float timeCountHurc;

    //save 
    private float lastEarthPosX;
    /// <summary>
    /// Cached earth-copy x positions, so transforms are only written when a target changes.
    /// </summary>
    private float lastEarthEastPosX;
    private float lastEarthWestPosX;
    /// <summary>
    /// Phase of the HUD colour flash in addWindSpeed. It is reset whenever objList empties.
    /// </summary>
    private float timeCountHUDTip;

    /// <summary>
    /// needSlowSync brakes movement while touching a non-fighting hurricane, and ppTimeCount is the
    /// PingPong phase of that brake.
    /// </summary>
    private bool needSlowSync;
    private float ppTimeCount;

    /// <summary>
    /// Sets defaults before Start. instantiationData must hold an int at index 0 and a bool at
    /// index 1, or the unboxing casts throw.
    /// </summary>
    private void Awake()
    {
        rotateSpeed = HURC_MAX_RSPEED;
        moveSpeed = HURC_MAX_MSPEED;
        moveSpeedScale = 0f;
        psuTimestamp = 0f;

        timeCountStuff = 0f;
        timeCountHurc = 0f;
        timeCountHUDTip = 0f;

        lastScaleX = HURC_MIN_SIZE;
        moveDirection = Vector3.zero;
        // Starts just above HURC_WINDS_MIN, with 0 to 0.1 of random jitter.
        windSpeed = HURC_WINDS_MIN + UnityEngine.Random.Range(0f, 0.1f);
        isGameOver = false;
        rotateDirection = Vector3.up;

        needSlowdown = false;
        slowdownPos = Vector3.zero;

        lastEarthPosX = 0f;
        lastEarthEastPosX = 0f;
        lastEarthWestPosX = 0f;
        netPosition = Vector3.zero;
        netScaleX = 0f;
        isFirstNetUpdate = true;

        isSkillHide = false;
        isSkillSprint = false;
        skillSprintScale = 1f;

        isFighting = false;

        needSlowSync = false;
        ppTimeCount = 0.1f;

        // The spawner hands the texture number and the hemisphere over as the instantiation data.
        hurcNO = (int)photonView.instantiationData[0];
        isInitNorth = (bool)photonView.instantiationData[1];

        // A higher sorting order draws in front, so owner 1 (888887) draws over owner 2 (888886).
        GetComponent<Renderer>().sortingOrder = 888888 - photonView.ownerId;
        GetComponent<Renderer>().sortingLayerName = "Hurricane";
    }

    /// <summary>
    /// Finds scene objects by absolute path, so the earth copies and MainCanvas children must exist
    /// under those names.
    /// </summary>
    private void Start() 
    {
        mainManager = Camera.main.GetComponent<MainManager>();

        earth = GameObject.Find("/earth");
        earthWest = GameObject.Find("/earth_west");
        earthEast = GameObject.Find("/earth_east");

        posInEarth = transform.localPosition;

        labelName = Instantiate(preLabelName, Vector3.zero, Quaternion.identity).transform;
        labelName.SetParent(GameObject.Find("/MainCanvas/Name_layer").transform, false);

        // The name label sits at the screen point 0.56 units along z from the storm. Update
        // repeats this placement every frame.
        Vector3 pos = transform.position;
        pos.z += 0.56f;
        Vector2 screenPos = Camera.main.WorldToScreenPoint(pos);
        labelName.position = screenPos;

        //随机颜色
        myColor = ColorHSV.GetRandomColor((float)photonView.owner.CustomProperties["myColor"], 0.2f / 0.255f, 0.22f / 0.255f);
        labelName.GetComponent<Text>().color = myColor;
        labelName.GetComponent<Text>().text = photonView.owner.NickName;

        // Registers in the manager's list. OnDestroy removes it again.
        mainManager.hurcList.Add(gameObject);

        //粒子系统
        wavePS = transform.GetChild(0).GetComponent<ParticleSystem>();

        //设置自己和他人的贴图
        GetComponent<MeshRenderer>().materials[0].SetTexture("_MainTex", Resources.Load<Texture>("hur_" + hurcNO));
        if (isInitNorth)
        {
            GetComponent<MeshRenderer>().materials[0].SetTextureScale("_MainTex", new Vector2(1, -1));
            rotateDirection = Vector3.down;
        }
        else
        {
            GetComponent<MeshRenderer>().materials[0].SetTextureScale("_MainTex", new Vector2(1f, 1f));
            rotateDirection = Vector3.up;
        }

        // Remote copies stay invisible, with no particles and no label, until Update receives
        // their first position and scale.
        if (!photonView.isMine)
        {
            gameObject.GetComponent<Renderer>().enabled = false;
            var em = wavePS.emission;
            em.enabled = false;
            labelName.gameObject.SetActive(false);
        }
        else
        {
            // Only the owner binds the HUD and skill buttons, so those fields stay null on remote
            // copies.
            mainManager.mineHurc = gameObject;

            hudbgImage = GameObject.Find("/MainCanvas/Panel_hud").GetComponent<Image>();
            hudWidth = GameObject.Find("/MainCanvas/Panel_hud").GetComponent<RectTransform>().rect.width;
            mphText = GameObject.Find("/MainCanvas/Panel_hud").transform.Find("Text_mph").GetComponent<Text>();
            indcImage = GameObject.Find("/MainCanvas/Panel_hud/Image_indc");
            catText = GameObject.Find("/MainCanvas/Panel_hud").transform.Find("Text_cat").GetComponent<Text>();

            buttonSkillHide = GameObject.Find("/MainCanvas/Button_skill_hide");
            buttonSkillSprint = GameObject.Find("/MainCanvas/Button_skill_sprint");

            mphText.text = "" + (int)windSpeed;
            // For example, wind 30 on a 400-wide panel puts the indicator at x 60.
            indcImage.GetComponent<RectTransform>().anchoredPosition = new Vector3(hudWidth * (windSpeed / HURC_WINDS_OVER), -9.8f, 0);
            transform.localScale = new Vector3(HURC_MIN_SIZE, 1f, HURC_MIN_SIZE);
            var em = wavePS.emission;
            em.enabled = true;
            GameObject.Find("/MainCanvas/Panel_hud").transform.Find("Text_name").GetComponent<Text>().text = photonView.owner.NickName;

            AudioFX.Instance.windb(0.1f);
            StartCoroutine(windSound());
        }
    }

    /// <summary>
    /// Plays a random wind sound every 12 to 22 seconds for as long as the coroutine runs. The int
    /// Range(0, 2) yields 0 or 1, giving each clip an even chance.
    /// </summary>
    private IEnumerator windSound()
    {
        while(true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(12f, 22f));
            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                AudioFX.Instance.windb(UnityEngine.Random.Range(0.05f, 0.8f));
            }
            else 
            {
                AudioFX.Instance.winda(UnityEngine.Random.Range(0.05f, 0.4f));
            }
        }
    }

    /// <summary>
    /// Does nothing after game over. Otherwise it clamps z, runs either the remote-follow branch or
    /// the owner simulation, and then spins the storm, refreshes particles and moves the label for
    /// both kinds of copy.
    /// </summary>
    private void Update() 
    {
        if (isGameOver)
        {
            return;
        }

        //z轴限制
        Vector3 pos = transform.localPosition;
        // Keeps the storm within ±LimitEarthHeight on local z.
        if (Mathf.Abs(pos.z) > MainManager.LimitEarthHeight)
        {
            pos.z = pos.z < 0 ? -MainManager.LimitEarthHeight : MainManager.LimitEarthHeight;
            transform.localPosition = pos;
        }

        if (!photonView.isMine) 
        {
            if (isFirstNetUpdate)
            {
                //首次更新
                if (netPosition != Vector3.zero && netScaleX != 0)
                {
                    transform.localPosition = netPosition;
                    initPosX = transform.localPosition.x;
                    // The parent is chosen by the sign of x. worldPositionStays false keeps the
                    // received local position under the new parent.
                    transform.SetParent(initPosX < 0 ? mainManager.earthWest.transform : mainManager.earthEast.transform, false);
                    transform.localScale = new Vector3(netScaleX, 1, netScaleX);
                    gameObject.GetComponent<Renderer>().enabled = true;
                    var em = wavePS.emission;
                    em.enabled = true;
                    labelName.gameObject.SetActive(true);
                    isFirstNetUpdate = false;
                }
            }
            else
            {
                // A gap wider than half the earth is treated as a wrap across the seam. The copy
                // is mirrored as far beyond the edge on netPosition's side as it sat inside the
                // opposite edge. With HalfEarthWidth 10, local x -9 and net x 9, it jumps to 11
                // and then lerps toward 9.
                if (Mathf.Abs(transform.localPosition.x - netPosition.x) > MainManager.HalfEarthWidth)
                {
                    transform.localPosition = new Vector3(
                        (netPosition.x > 0 ? 1f : -1f) * MainManager.HalfEarthWidth + (netPosition.x > 0 ? 1f : -1f) * (MainManager.HalfEarthWidth - Mathf.Abs(transform.localPosition.x)),
                        transform.localPosition.y,
                        transform.localPosition.z);
                }
                else
                {
                    // Exponential smoothing: at 60 fps each frame covers about 6.7% of the
                    // remaining gap.
                    transform.localPosition = Vector3.Lerp(transform.localPosition, netPosition, 4f * Time.deltaTime);
                }

                transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(netScaleX, 1, netScaleX), 4f * Time.deltaTime);
            }

            // Reparents when x crosses 0 and updates initPosX, so each crossing reparents only
            // once.
            if (initPosX < 0 && transform.localPosition.x >= 0) 
            {
                transform.SetParent(mainManager.earthEast.transform, false);
                initPosX = transform.localPosition.x;
            }
            else if (initPosX >= 0 && transform.localPosition.x < 0)
            {
                transform.SetParent(mainManager.earthWest.transform, false);
                initPosX = transform.localPosition.x;
            }
        }
        else 
        {
            //------------ 地球位置滚动计算 -------------
            
            float tempMiddle = earth.transform.position.x;
            float tempEast = earthEast.transform.position.x;
            float tempWest = earthWest.transform.position.x;

            if (pos.x < 0)
            {
                int space = (int)(pos.x / MainManager.HalfEarthWidth);
                if (Mathf.Abs(pos.x % MainManager.HalfEarthWidth) > MainManager.QuarterEarthWidth)
                {
                    if (space % 2 == 0)
                    {
                        tempEast = MainManager.HalfEarthWidth * space - MainManager.EarthSize.x;
                    }
                    else
                    {
                        tempWest = MainManager.HalfEarthWidth * (space - 1);
                    }
                }
                else
                {
                    if (space % 2 == 0)
                    {
                        tempEast = MainManager.HalfEarthWidth * (space + 2) - MainManager.EarthSize.x;
                    }
                    else 
                    {
                        tempWest = MainManager.HalfEarthWidth * (space + 1);
                    }
                }

                if (space == 0) 
                {
                    tempMiddle = 0;
                }
                else if ((space + 1) % 2 == 0)
                {
                    tempMiddle = -MainManager.EarthSize.x * (Mathf.Abs(space + 1) / 2 + 1);
                }
                else
                {
                    tempMiddle = -MainManager.EarthSize.x * (Mathf.Abs(space + 2) / 2 + 1);
                }
            }
            else if (pos.x > 0) 
            {
                int space = (int)(pos.x / MainManager.HalfEarthWidth);
                if (Mathf.Abs(pos.x % MainManager.HalfEarthWidth) > MainManager.QuarterEarthWidth)
                {
                    if (space % 2 == 0)
                    {
                        tempWest = MainManager.HalfEarthWidth * space + MainManager.EarthSize.x;
                    }
                    else
                    {
                        tempEast = MainManager.HalfEarthWidth * (space + 1);
                    }
                }
                else
                {
                    if (space % 2 == 0)
                    {
                        tempWest = MainManager.HalfEarthWidth * (space - 2) + MainManager.EarthSize.x;
                    }
                    else
                    {
                        tempEast = MainManager.HalfEarthWidth * (space - 1);
                    }
                }

                if (space == 0)
                {
                    tempMiddle = 0;
                }
                else if ((space - 1) % 2 == 0)
                {
                    tempMiddle = MainManager.EarthSize.x * (Mathf.Abs(space - 1) / 2 + 1);
                }
                else
                {
                    tempMiddle = MainManager.EarthSize.x * (Mathf.Abs(space - 2) / 2 + 1);
                }
            }

            //更新地球位置
            if (!Mathf.Approximately(tempMiddle, lastEarthPosX))
            {
                earth.transform.position = new Vector3(tempMiddle, 0, 0);
                lastEarthPosX = tempMiddle;
            }

            if (!Mathf.Approximately(tempEast, lastEarthEastPosX))
            {
                earthEast.transform.position = new Vector3(tempEast, 0, 0);
                lastEarthEastPosX = tempEast;
            }

            if (!Mathf.Approximately(tempWest, lastEarthWestPosX))
            {
                earthWest.transform.position = new Vector3(tempWest, 0, 0);
                lastEarthWestPosX = tempWest;
            }

            //-------------飓风在地球中的真实位置计算结算-----------------

            posInEarth = new Vector3((Mathf.Abs(tempMiddle) - Mathf.Abs(pos.x)) * (pos.x > 0 ? -1f : 1f), pos.y, pos.z);
            
            #region operate move
            if (moveSpeedScale > 0)
            {
                // The brake multiplies moveSpeedScale by 1 minus PingPong(t, 0.5) every frame. t
                // starts at 0.1 and grows by half of deltaTime, so the factor rises to 0.5 and
                // falls back, and the flag clears once t passes 0.9, about 1.6 s later.
                if (needSlowSync)
                {
                    ppTimeCount += Time.deltaTime / 2f;
                    float ppVal = Mathf.PingPong(ppTimeCount, 0.5f);

                    moveSpeedScale *= 1-ppVal;
                    if (ppVal < 0.1f)
                    {
                        needSlowSync = false;
                        ppTimeCount = 0.1f;
                    }
                }

                // The step is applied per frame in world space. For example, scale 1, moveSpeed
                // 0.05 and sprint 3 give 0.15 units per frame.
                transform.Translate(moveDirection * moveSpeedScale * moveSpeed * skillSprintScale, Space.World);
                // Remembers a point one moveSpeedScale length ahead, for coasting once input
                // stops.
                slowdownPos = transform.localPosition + moveDirection * (1f * moveSpeedScale);
                needSlowdown = true;
            }
            else
            {
                if (needSlowdown)
                {
                    // Lerps by moveSpeed (0.02 to 0.05) of the remaining gap each frame. It stops
                    // once V3Equal finds the storm within 0.01 units.
                    transform.localPosition = Vector3.Lerp(transform.localPosition, slowdownPos, moveSpeed);
                    if (V3Equal(transform.localPosition, slowdownPos))
                    {
                        needSlowdown = false;
                    }
                }
            }
            #endregion

            //风速相关
            if (objList.Count > 0)
            {
                float sum = 0f;//风暴数值变化
                bool isContactLand = true;//保证每次登陆判定只能减一次

                for (int i = 0; i < objList.Count; i++)
                {
                    GameObject temp = (GameObject)objList[i];
                    if (temp != null)
                    {
                        if (temp.tag == "TAG_CLOUD")
                        {
                            sum += 0.008f;
                        }
                        else if (temp.tag == "TAG_HURC")
                        {
                            HurcUpdate tempHurc = temp.GetComponent<HurcUpdate>();
                            // While the opponent is fighting, the stronger storm gains 0.1 *
                            // max(opponent/100, 1) and the weaker loses 0.1 * max(own/100, 1).
                            // Equal speeds change nothing. At 120 against 80 the gain is 0.1.
                            if (tempHurc.isFighting)
                            {
                                if (tempHurc.windSpeed > HURC_WINDS_GONE)
                                {
                                    if (windSpeed > tempHurc.windSpeed)
                                    {
                                        sum += 0.1f * Mathf.Max(tempHurc.windSpeed / 100f, 1);
                                    }
                                    else if (windSpeed < tempHurc.windSpeed)
                                    {
                                        sum -= 0.1f * Mathf.Max(windSpeed / 100f, 1);
                                    }
                                }
                                else 
                                {
                                    // An opponent at or below the floor is scored as a kill: 500
                                    // points, or 100 if it carries RobotUpdate.
                                    int addscore = 500;

                                    if (temp.GetComponent<RobotUpdate>() != null)
                                    {
                                        addscore = 100;
                                    }

                                    mainManager.addKilled(1);
                                    mainManager.addScore(addscore);

                                    Transform labelScore = Instantiate(mainManager.preLabelScore, temp.transform.position, Quaternion.identity).transform;
                                    labelScore.GetComponent<Text>().text = "+" + addscore;
                                    labelScore.GetComponent<Text>().fontSize = 20;
                                    labelScore.GetComponent<LabelScoreUpdate>().TextColor = tempHurc.myColor;

                                    // Decrementing i keeps the loop on the element that shifted
                                    // into this slot.
                                    objList.RemoveAt(i);
                                    i--;

                                    if (objList.Count == 0)
                                    {
                                        if (hudbgImage != null)
                                        {
                                            hudbgImage.color = hudbgColorNormal;
                                            timeCountHUDTip = 0f;
                                        }
                                    }
                                }
                            }
                        }
                        else if (temp.tag == "TAG_LAND" && isContactLand)
                        {
                            sum -= 0.016f * Mathf.Max(windSpeed / 100f, 1);
                            isContactLand = false;
                        }
                    }
                    else
                    {
                        // Destroyed objects compare equal to null through Unity's operator, so
                        // they are pruned here.
                        objList.RemoveAt(i);
                        i--;
                        if (objList.Count == 0)
                        {
                            if (hudbgImage != null)
                            {
                                hudbgImage.color = hudbgColorNormal;
                                timeCountHUDTip = 0f;
                            }
                        }
                    }
                }

                #region operate windspeed

                // Applied once per frame. addWindSpeed ignores a zero sum.
                addWindSpeed(sum);

                #endregion
            }
        }

        #region operate rotate
        // Spin uses deltaTime, so it is frame-rate independent, unlike the translation.
        transform.Rotate(this.rotateDirection * rotateSpeed * Time.deltaTime);
        #endregion

        #region operate scale
        psuTimestamp += Time.deltaTime;
        if (psuTimestamp > 1)
        {
            // Refreshes at most once per second, and only if the scale changed since the last
            // refresh. The band is picked by wind speed, not scale.
            if (lastScaleX != transform.localScale.x)
            {
                //粒子系统
                if (windSpeed <= HURC_WINDS_OVER)
                {
                    // bilv runs 0 to 1 across MIN_SIZE to OVER_SIZE, so psScale runs 1 to 3. At
                    // scale 1.4, psScale is 2: speed 0.8, size 6 to 8, 40 particles, rate 24,
                    // radius 0.8.
                    float bilv = (transform.localScale.x - HURC_MIN_SIZE) / (HURC_OVER_SIZE - HURC_MIN_SIZE);
                    float psScale = 1 + 2 * bilv;

                    // startSize is a struct copy, so it must be assigned back to main, as the next
                    // lines do.
                    var main = wavePS.main;
                    main.startSpeed = 0.4f * psScale;
                    var startSize = main.startSize;
                    startSize.constantMin = 3 * psScale;
                    startSize.constantMax = 4 * psScale;
                    main.startSize = startSize;
                    main.maxParticles = (int)(20 * psScale);

                    var ee = wavePS.emission;
                    ee.rateOverTime = 12 * psScale;

                    var shape = wavePS.shape;
                    shape.radius = 0.4f * psScale;
                }
                else
                {
                    // Upper band: psScale runs 3 to 5, with the particle cap fixed at 60.
                    float bilv = (transform.localScale.x - HURC_OVER_SIZE) / (HURC_MAX_SIZE - HURC_OVER_SIZE);
                    float psScale = 3 + 2 * bilv;

                    var main = wavePS.main;
                    main.startSpeed = 0.4f * psScale;
                    var startSize = main.startSize;
                    startSize.constantMin = 3 * psScale;
                    startSize.constantMax = 4 * psScale;
                    main.startSize = startSize;
                    main.maxParticles = 60;

                    var ee = wavePS.emission;
                    ee.rateOverTime = 12 * psScale;

                    var shape = wavePS.shape;
                    shape.radius = 0.4f * psScale;
                }

                if (photonView.isMine)
                {
                    // catText exists only on the owner's copy.
                    catText.text = getCategoryName();
                }

                lastScaleX = transform.localScale.x;
                psuTimestamp = 0f;
            }
        }
        #endregion
        
        Vector3 pos2 = transform.position;
        pos2.z += 0.56f;
        Vector2 screenPos = Camera.main.WorldToScreenPoint(pos2);
        labelName.position = screenPos;
    }

    /// <summary>
    /// Squared distance under 0.0001 means the two vectors are within 0.01 units.
    /// </summary>
    protected bool V3Equal(Vector3 a, Vector3 b)
    {
        return Vector3.SqrMagnitude(a - b) < 0.0001f;
    }

    /// <summary>
    /// Owner only. Tracks tagged overlaps, makes a hidden opponent visible locally, and tells all
    /// clients this storm is fighting.
    /// </summary>
    private void OnTriggerEnter(Collider other) 
    {
        if (!photonView.isMine)
        {
            return;
        }

        if (other.gameObject.tag == "TAG_CLOUD" ||
            other.gameObject.tag == "TAG_HURC" ||
            other.gameObject.tag == "TAG_LAND")
        {
            objList.Add(other.gameObject);
        }

        //area check
        if (other.gameObject.tag == "TAG_HURC")
        {
            if (other.gameObject.GetComponent<HurcUpdate>().isSkillHide)
            {
                other.gameObject.GetComponent<Renderer>().enabled = true;
            }

            photonView.RPC("hurcTrigger", PhotonTargets.All, true);
        }
    }

    /// <summary>
    /// Owner only. Drops the object, hides a still-hidden opponent again, and clears the fighting
    /// flag everywhere only once no hurricane remains in objList.
    /// </summary>
    private void OnTriggerExit(Collider other) 
    {
        if (!photonView.isMine)
        {
            return;
        }

        if (other.gameObject.tag == "TAG_CLOUD" ||
            other.gameObject.tag == "TAG_HURC" ||
            other.gameObject.tag == "TAG_LAND")
        {
            objList.Remove(other.gameObject);
        }
        
        if (other.gameObject.tag == "TAG_HURC")
        {
            if (other.gameObject.GetComponent<HurcUpdate>().isSkillHide)
            {
                other.gameObject.GetComponent<Renderer>().enabled = false;
            }

            // Stops at the first hurricane found, so count is only 0 or 1.
            int count = 0;
            for (int i = 0; i < objList.Count; i++)
            {
                GameObject c = (GameObject)objList[i];
                if (c != null && c.tag == "TAG_HURC")
                {
                    count++;
                    break;
                }
            }
            if (count == 0)
            {
                photonView.RPC("hurcTrigger", PhotonTargets.All, false);
            }
        }

        if (hudbgImage != null && objList.Count == 0)
        {
            hudbgImage.color = hudbgColorNormal;
            timeCountHUDTip = 0f;
        }
    }

    /// <summary>
    /// Owner only. Brakes while touching a non-fighting hurricane. The sound timer is shared across
    /// every overlapping storm.
    /// </summary>
    private void OnTriggerStay(Collider other) 
    {
        if (!photonView.isMine)
        {
            return;
        }

        if (other.gameObject.tag == "TAG_HURC")
        {
            HurcUpdate _hurc = other.gameObject.GetComponent<HurcUpdate>();
            if (!_hurc.isFighting)
            {
                needSlowSync = true;
            }
            else 
            {
                needSlowSync = false;
                ppTimeCount = 0.1f;
            }

            if (timeCountHurc > 0.06f)
            {
                // Plays a collision sound only when the opponent is fighting and both storms are
                // above the floor.
                if (_hurc.isFighting && this.windSpeed > HURC_WINDS_GONE && _hurc.windSpeed > HURC_WINDS_GONE)
                {
                    AudioFX.Instance.hurcColl();
                }
                timeCountHurc = 0f;
            }
            else 
            {
                timeCountHurc += Time.deltaTime;
            }
        }
    }

    /// <summary>
    /// Sent by the owner to all clients, so each copy knows whether this storm is in a fight.
    /// </summary>
    [PunRPC]
    private void hurcTrigger(bool b)
    {
        isFighting = b;
    }

    /// <summary>
    /// Maps wind to a category name with inclusive lower bounds: 74 gives CATEGORY 1, 73.9 gives
    /// TROPICAL STORM, and 200 or more gives MONSTER STORM.
    /// </summary>
    public string getCategoryName()
    {
        if (windSpeed < HURC_WINDS_TS)
        {
            return "TROPICAL DEPRESSION";
        }
        else if (windSpeed < HURC_WINDS_CAT1)
        {
            return "TROPICAL STORM";
        }
        else if (windSpeed < HURC_WINDS_CAT2)
        {
            return "CATEGORY 1";
        }
        else if (windSpeed < HURC_WINDS_CAT3)
        {
            return "CATEGORY 2";
        }
        else if (windSpeed < HURC_WINDS_CAT4)
        {
            return "CATEGORY 3";
        }
        else if (windSpeed < HURC_WINDS_CAT5)
        {
            return "CATEGORY 4";
        }
        else if (windSpeed < HURC_WINDS_OVER)
        {
            return "CATEGORY 5";
        }

        return "MONSTER STORM";
    }

    /// <summary>
    /// Runs on every client. It stops Update, hides the mesh and wave particles, and plays the
    /// second child's particle system. Only the owner plays the death sound and disconnects.
    /// </summary>
    [PunRPC]
    private void playerGameOver()
    {
        isGameOver = true;
        GetComponent<MeshRenderer>().enabled = false;
        var em = wavePS.emission;
        em.enabled = false;

        transform.GetChild(1).GetComponent<ParticleSystem>().Play();

        if (photonView.isMine)
        {
            AudioFX.Instance.playerDie();
            StartCoroutine(needDisconnect());
        }
    }

    /// <summary>
    /// Waits one second so the death effect can play, then ends the game and disconnects.
    /// </summary>
    private IEnumerator needDisconnect()
    {
        yield return new WaitForSeconds(1f);
        mainManager.gameOver();
        mainManager.needReConnect = true;
        PhotonNetwork.Disconnect();
    }

    /// <summary>
    /// hudbgImage is bound only on the owner's copy in Start.
    /// </summary>
    public void addWindHudColorTip()
    {
        hudbgImage.color = hudbgColorGreen; 
        StartCoroutine(addWindHudColorTipEnum());
    }

    /// <summary>
    /// Ten steps 0.1 s apart, each moving 20% toward normal. About 11% of the green difference
    /// remains at the end.
    /// </summary>
    private IEnumerator addWindHudColorTipEnum()
    {
        for (int i = 0; i < 10; i++)
        {
            yield return new WaitForSeconds(0.1f);

            if (isGameOver)
            {
                break;
            }

            hudbgImage.color = Color.Lerp(hudbgImage.color, hudbgColorNormal, 0.2f);
        }
    }

    /// <summary>
    /// Owner only. Flashes the HUD green or red, clamps wind to [GONE, MAX], and then changes scale
    /// and speeds incrementally. In the lower band, +1 wind adds 2.4/170, about 0.014, to the
    /// scale, and takes 10/170, about 0.059, from the spin speed.
    /// </summary>
    public void addWindSpeed(float value)
    {
        if (!photonView.isMine || isGameOver)
        {
            return;
        }
        
        if (mphText == null || indcImage == null)
        {
            return;
        }

        timeCountHUDTip += Time.deltaTime;
        if (value > 0)
        {
            hudbgImage.color = Color.Lerp(hudbgColorNormal, hudbgColorGreen, Mathf.PingPong(timeCountHUDTip, 1f));
        }
        else if (value < 0)
        {
            hudbgImage.color = Color.Lerp(hudbgColorNormal, hudbgColorRed, Mathf.PingPong(timeCountHUDTip, 1f));
        }
        else 
        {
            return;
        }

        windSpeed += value;
        windSpeed = Mathf.Min(windSpeed, HURC_WINDS_MAX);
        // After clamping, any drop that reaches the floor lands exactly on HURC_WINDS_GONE, which
        // triggers game over below.
        windSpeed = Mathf.Max(windSpeed, HURC_WINDS_GONE);

        if (windSpeed >= HURC_WINDS_MAX)
        {
            return;
        }

        mainManager.RoundWinds = windSpeed;

        if (windSpeed <= HURC_WINDS_GONE)
        {
            photonView.RPC("playerGameOver", PhotonTargets.All);
            return;
        }
        else if (windSpeed <= HURC_WINDS_OVER)
        {
            float bilv = value / (HURC_WINDS_OVER - HURC_WINDS_MIN);
            float ss = bilv * (HURC_OVER_SIZE - HURC_MIN_SIZE) + transform.localScale.x;
            transform.localScale = new Vector3(ss, 1, ss);
            
            rotateSpeed -= bilv * (HURC_MAX_RSPEED - HURC_OVER_RSPEED);
            moveSpeed -= bilv * (HURC_MAX_MSPEED - HURC_OVER_MSPEED);

            indcImage.GetComponent<RectTransform>().anchoredPosition = new Vector3(Mathf.Min(hudWidth * (windSpeed / HURC_WINDS_OVER), hudWidth), -9.8f, 0);
        }
        else 
        {
            // The upper band spreads the change over 9799 wind units, so +1 grows the scale by
            // about 0.00045.
            float bilv = value / (HURC_WINDS_MAX - HURC_WINDS_OVER);
            float ss = bilv * (HURC_MAX_SIZE - HURC_OVER_SIZE) + transform.localScale.x;
            transform.localScale = new Vector3(ss, 1, ss);

            rotateSpeed -= bilv * (HURC_OVER_RSPEED - HURC_MIN_RSPEED);
            moveSpeed -= bilv * (HURC_OVER_MSPEED - HURC_MIN_MSPEED);
        }

        mphText.text = "" + (int)windSpeed;
    }

    /// <summary>
    /// Receiver-side absolute mapping from wind to size and speeds. Wind 115 gives bilv 0.5, so
    /// netScaleX is 1.4, spin 15 and move 0.045.
    /// </summary>
    public void setWindSpeed(float winds)
    {
        windSpeed = Mathf.Min(winds, HURC_WINDS_MAX);

        if (windSpeed <= HURC_WINDS_OVER)
        {
            float bilv = (windSpeed - HURC_WINDS_MIN) / (HURC_WINDS_OVER - HURC_WINDS_MIN);
            netScaleX = bilv * (HURC_OVER_SIZE - HURC_MIN_SIZE) + HURC_MIN_SIZE;

            rotateSpeed = HURC_MAX_RSPEED - bilv * (HURC_MAX_RSPEED - HURC_OVER_RSPEED);
            moveSpeed = HURC_MAX_MSPEED - bilv * (HURC_MAX_MSPEED - HURC_OVER_MSPEED);
        }
        else
        {
            float bilv = (windSpeed - HURC_WINDS_OVER) / (HURC_WINDS_MAX - HURC_WINDS_OVER);
            netScaleX = bilv * (HURC_MAX_SIZE - HURC_OVER_SIZE) + HURC_OVER_SIZE;

            rotateSpeed = HURC_OVER_RSPEED - bilv * (HURC_OVER_RSPEED - HURC_MIN_RSPEED);
            moveSpeed = HURC_OVER_MSPEED - bilv * (HURC_OVER_MSPEED - HURC_MIN_MSPEED);
        }
    }

    /// <summary>
    /// The read order must match the write order: position first, then wind.
    /// </summary>
    private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // The owner sends where its storm is on the map and how strong it is; other clients glide
        // toward that position and derive the size from the wind speed.
        if (stream.isWriting)
        {
            stream.SendNext(posInEarth);
            stream.SendNext(windSpeed);
        }
        else
        {
            netPosition = (Vector3)stream.ReceiveNext();
            setWindSpeed((float)stream.ReceiveNext());
        }
    }

    /// <summary>
    /// The label is parented to the canvas, not the storm, so it is destroyed here explicitly. The
    /// storm is also removed from the manager's list.
    /// </summary>
    private void OnDestroy()
    {
        if (labelName && labelName.gameObject != null)
        {
            Destroy(labelName.gameObject);
        }

        if (mainManager != null)
        {
            mainManager.hurcList.Remove(gameObject);
        }
    }

    /// <summary>
    /// Requires the owner, no active hide and enough coins. It then spends the coins, tints the
    /// button and starts the hide on every client. Otherwise it plays a fail sound, and shows a tip
    /// only when coins are short.
    /// </summary>
    public void skillHide()
    {
        if (photonView.isMine && !isSkillHide && mainManager.coinNum >= MainManager.SKILL_COIN_HIDE)
        {
            AudioFX.Instance.actionHide();
            mainManager.addCoin(-MainManager.SKILL_COIN_HIDE);
            buttonSkillHide.GetComponent<Image>().color = buttonSkillActiveColor;
            photonView.RPC("skillHideRPC", PhotonTargets.All);
        }
        else 
        {
            AudioFX.Instance.actionFail();
            if (mainManager.coinNum < MainManager.SKILL_COIN_HIDE)
            {
                mainManager.showTips("Not enough coins!", 0.2f);
            }
        }
    }

    [PunRPC]
    private void skillHideRPC()
    {
        StartCoroutine(hideAnimBegin());
    }

    /// <summary>
    /// Blinks with 12 toggles 0.15 s apart, about 1.8 s. The even count leaves visibility as it
    /// started. It then swaps to the "_st" texture: the owner stays visible while others lose the
    /// renderer, particles and label.
    /// </summary>
    private IEnumerator hideAnimBegin()
    {
        isSkillHide = true;
        for (int i = 0; i < 12; i++)
        {
            yield return new WaitForSeconds(0.15f);

            GetComponent<Renderer>().enabled = !GetComponent<Renderer>().enabled;
        }

        GetComponent<MeshRenderer>().materials[0].SetTexture("_MainTex", Resources.Load<Texture>("hur_" + hurcNO + "_st"));

        if (photonView.isMine)
        {
            GetComponent<Renderer>().enabled = true;
        }
        else
        {
            GetComponent<Renderer>().enabled = false;
            var em = wavePS.emission;
            em.enabled = false;
            labelName.gameObject.SetActive(false);
        }

        StartCoroutine(hideAnimEnd());
    }

    /// <summary>
    /// After 20 s it blinks again and restores the normal look, unless the game ended meanwhile, in
    /// which case it only clears the flag.
    /// </summary>
    private IEnumerator hideAnimEnd()
    {
        yield return new WaitForSeconds(20f);

        if (!isGameOver)
        {
            for (int i = 0; i < 12; i++)
            {
                yield return new WaitForSeconds(0.15f);

                GetComponent<Renderer>().enabled = !GetComponent<Renderer>().enabled;
            }

            isSkillHide = false;

            GetComponent<MeshRenderer>().materials[0].SetTexture("_MainTex", Resources.Load<Texture>("hur_" + hurcNO));

            if (photonView.isMine)
            {
                GetComponent<Renderer>().enabled = true;
            }
            else
            {
                GetComponent<Renderer>().enabled = true;
                var em = wavePS.emission;
                em.enabled = true;
                labelName.gameObject.SetActive(true);
            }
        }
        else 
        {
            isSkillHide = false;
        }

        if (photonView.isMine)
        {
            buttonSkillHide.GetComponent<Image>().color = buttonSkillNormalColor;
        }
    }

    /// <summary>
    /// Local only, with no RPC. It triples the owner's per-frame step until sprintEnd decays it.
    /// </summary>
    public void skillSprint()
    {
        if (photonView.isMine && !isSkillSprint && mainManager.coinNum >= MainManager.SKILL_COIN_SPRINT)
        {
            AudioFX.Instance.actionSprint();
            buttonSkillSprint.GetComponent<Image>().color = buttonSkillActiveColor;
            mainManager.addCoin(-MainManager.SKILL_COIN_SPRINT);
            isSkillSprint = true;
            skillSprintScale = 3f;
            StartCoroutine(sprintEnd());
        }
        else
        {
            AudioFX.Instance.actionFail();
            if (mainManager.coinNum < MainManager.SKILL_COIN_SPRINT)
            {
                mainManager.showTips("Not enough coins!", 0.2f);
            }
        }
    }

    /// <summary>
    /// After 2 s it steps the multiplier down by 0.1 per wait, about 20 steps from 3. The final
    /// assignment removes any float residue left near 1.
    /// </summary>
    private IEnumerator sprintEnd()
    {
        yield return new WaitForSeconds(2f);

        while (skillSprintScale > 1f)
        {
            yield return new WaitForSeconds(Time.deltaTime);
            skillSprintScale -= 0.1f;
        }

        skillSprintScale = 1f;
        isSkillSprint = false;
        buttonSkillSprint.GetComponent<Image>().color = buttonSkillNormalColor;
    }
}
