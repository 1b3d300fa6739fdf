/*
 * Turns an XP gain into a burst of gem sprites that fly into an XP bar. Emit scales the XP range
 * by the bar's gem multiplier, spawns one gem per unit and enters Spawning. Update then drives the
 * gems with unscaled time: in Spawning they fan out to hover points, in Awarding they are released
 * one by one into the bar's glow edge and the bar grows on each arrival, and in Finished every gem
 * object has been destroyed. Skip speeds up the remaining gems and stops the Grow calls. Callers
 * either poll IsDone or yield on RewardCoroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class InsightXpGems : MonoBehaviour
{
    /// <summary>
    /// Gems spawned by the latest Emit; emptied and their objects destroyed once all have been
    /// deposited.
    /// </summary>
    private List<InsightXpGems.InsightParticle> m_insightParticles = new List<InsightXpGems.InsightParticle>();
    public GameObject insightGem;
    public InsightXpBar xpBar;
    public RectTransform gemsEmissionPoint;
    private float m_pauseTimer;
    private bool m_wasXpBarFreezedLastFrame;
    /// <summary>
    /// Starts as Waiting, the enum's first value, so Update does nothing until Emit runs.
    /// </summary>
    private InsightXpGems.InsightGemsManageState m_state;
    /// <summary>
    /// Seconds of unscaled time since the last SetState; Awarding also resets it each time it
    /// releases a gem.
    /// </summary>
    private float m_stateTime;
    private bool m_stateInit;
    private float m_levelUpSpeed;
    private float m_targetXpValue;
    private bool m_skip;
    /// <summary>
    /// Also clears the init flag, so Spawning's one-time setup runs again on the next Update.
    /// </summary>
    private void SetState(InsightXpGems.InsightGemsManageState state)
    {
        this.m_state = state;
        this.m_stateTime = 0f;
        this.m_stateInit = false;
    }

    /// <summary>
    /// True only once more than 4 seconds of unscaled time have passed in Finished.
    /// </summary>
    public bool IsDone()
    {
        return this.m_state == InsightXpGems.InsightGemsManageState.Finished && this.m_stateTime > 4f;
    }

    /// <summary>
    /// Polls every 0.1 real seconds and ends as soon as the state reaches Finished, without the
    /// 4-second delay that IsDone adds.
    /// </summary>
    public IEnumerator RewardCoroutine(int startingXp, int endingXp)
    {
        this.Emit(startingXp, endingXp);
        while (this.m_state != InsightXpGems.InsightGemsManageState.Finished)
        {
            yield return new WaitForSecondsRealtime(0.1f);
            continue;
        }
        yield break;
    }

    public void Emit(int startingXp, int endingXp)
    {
        // Both bounds are scaled so that each gem stands for one scaled unit; for example, 10 to
        // 13 with a multiplier of 2 gives 20 to 26 and six gems. If the end is not above the
        // start, no gems spawn, and Update passes through Spawning and Awarding to Finished within
        // one frame.
        startingXp *= xpBar.GetGemMultipler();
        endingXp *= xpBar.GetGemMultipler();
        m_targetXpValue = endingXp;

        m_skip = false;
        // Half the emission rect's size; only x is used, as the fan radius.
        Vector3 emitSize = new Vector3(gemsEmissionPoint.sizeDelta.x, -gemsEmissionPoint.sizeDelta.y) * 0.5f;
        //emit gems
        for (int i = 0; i < m_targetXpValue - startingXp; i++)
        {
            GameObject newInsightGem = Instantiate(this.insightGem);
            // Parenting at the emission point's origin places the gem there; the second SetParent
            // keeps that world position, so startPos is the emission point expressed in the space
            // of the glow's grandparent.
            newInsightGem.transform.SetParent(this.gemsEmissionPoint);
            newInsightGem.transform.localScale = Vector3.one;
            newInsightGem.transform.localPosition = Vector3.zero;
            newInsightGem.transform.SetParent(this.xpBar.xpBarGlow.transform.parent.parent);
            newInsightGem.transform.localScale = Vector3.one;
            newInsightGem.gameObject.SetActive(true);

            InsightXpGems.InsightParticle insightParticle = new InsightXpGems.InsightParticle();
            insightParticle.particle = newInsightGem.transform;
            insightParticle.startPos = newInsightGem.transform.localPosition;
            // Random radius factor of magnitude 2.5 to 5 with a random sign, shrunk tenfold when
            // fewer than five gems spawn.
            float xmult = UnityEngine.Random.Range(0f, 1f) > 0.5f ? UnityEngine.Random.Range(-2.5f, -5f) : UnityEngine.Random.Range(2.5f, 5f);
            if (m_targetXpValue - startingXp < 5)
                xmult *= 0.1f;
            // Spreads the gems over a fan: the angle i*360/count ping-pongs within 0 to 180 and is
            // shifted to -90 to 90 around up. With 4 gems, i = 0, 1, 2, 3 give -90, 0, 90 and 0
            // degrees.
            Vector3 plusPos = Quaternion.AngleAxis(Mathf.PingPong(i * (360f / (float)(m_targetXpValue - startingXp)), 180) - 90f, Vector3.forward) * Vector3.up * emitSize.x * xmult;
            // Forces the offset upward, so gems with a negative xmult still rise, with x mirrored.
            plusPos[1] = Mathf.Abs(plusPos[1]);
            insightParticle.waitPos = insightParticle.startPos + plusPos;

            // Per-gem argument passed to GetGlowEdgePosition while skipping, in place of -1.
            insightParticle.skipPercent = UnityEngine.Random.Range(0.15f, 0.85f);
            this.m_insightParticles.Add(insightParticle);
        }

        SetState(InsightXpGems.InsightGemsManageState.Spawning);
    }

    public void Skip()
    {
        // Read by Update from the next frame; Emit clears it, so it applies only to the current
        // batch.
        m_skip = true;
    }

    private void Update()
    {
        // Unscaled time keeps the animation running even when Time.timeScale is zero or altered.
        this.m_stateTime += Time.unscaledDeltaTime;
        if (this.m_state == InsightXpGems.InsightGemsManageState.Waiting)
        {
            return;
        }
        // The state checks are separate ifs, so a state switch takes effect in the same frame.
        if (this.m_state == InsightXpGems.InsightGemsManageState.Spawning)
        {
            //animate in a cool way
            if (!this.m_stateInit)
            {
                this.m_stateInit = true;
                for (int i = 0; i < this.m_insightParticles.Count; i++)
                {
                    // Staggers start times by index from 0 up to just under 0.5, so gems with a
                    // higher index reach their hover point sooner; the tilt is a whole number of
                    // degrees from -19 to 18, since the integer Range excludes its maximum.
                    this.m_insightParticles[i].time = (float)i / (float)this.m_insightParticles.Count * 0.5f;
                    this.m_insightParticles[i].particle.localRotation = Quaternion.AngleAxis((float)UnityEngine.Random.Range(-19, 19), Vector3.forward);
                }
            }
            bool done = true;
            for (int i = 0; i < this.m_insightParticles.Count; i++)
            {
                if (this.m_insightParticles[i].state == InsightXpGems.InsightParticle.InsightParticleState.WaitingToDeposit) continue;
                this.m_insightParticles[i].time += Time.unscaledDeltaTime * 2f; ;
                // Time advances at double rate; the eased lerp is complete at time 1, and the gem
                // lingers until 1.3, then waits with its timer reset.
                this.m_insightParticles[i].particle.localPosition = Vector3.Lerp(this.m_insightParticles[i].startPos, this.m_insightParticles[i].waitPos, TorvaBexEasing.EaseOutQuad(0f, 1f, Mathf.Clamp01(this.m_insightParticles[i].time)));
                if (this.m_insightParticles[i].time > 1.3f)
                {
                    this.m_insightParticles[i].time = 0f;
                    this.m_insightParticles[i].state = InsightXpGems.InsightParticle.InsightParticleState.WaitingToDeposit;
                }
                else
                {
                    done = false;
                }
                // Perlin jitter of up to ±10 units per axis; it does not build up, because the
                // lerp rewrites the position every frame.
                this.m_insightParticles[i].particle.localPosition += Vector3.right * (Mathf.PerlinNoise(Time.unscaledTime + i * 0.13f, i * 0.03f) - 0.5f) * 20 + Vector3.up * (Mathf.PerlinNoise(Time.unscaledTime + i * 0.17f, i * 0.07f) - 0.5f) * 20;
            }
            // Awarding begins only when every gem is hovering.
            if (done)
            {
                this.SetState(InsightXpGems.InsightGemsManageState.Awarding);
            }
        }
        if (this.m_state == InsightXpGems.InsightGemsManageState.Awarding)
        {
            this.m_wasXpBarFreezedLastFrame = this.xpBar.IsPaused();
            bool isDone = true;
            for (int i = 0; i < this.m_insightParticles.Count; i++)
            {
                if (this.m_insightParticles[i].state == InsightXpGems.InsightParticle.InsightParticleState.WaitingToDeposit)
                {
                    this.m_insightParticles[i].particle.localPosition = this.m_insightParticles[i].waitPos;
                    // Releases gems one at a time: resetting m_stateTime makes the later waiting
                    // gems in this pass wait another 0.1 s, so 10 gems release over about a
                    // second. Skip releases them all in one frame.
                    if (m_stateTime > 0.1f || m_skip)
                    {
                        this.m_insightParticles[i].state = InsightXpGems.InsightParticle.InsightParticleState.Depositing;
                        m_stateTime = 0;
                    }
                }
                if (this.m_insightParticles[i].state == InsightXpGems.InsightParticle.InsightParticleState.Depositing)
                {
                    // Gems stall while the bar is paused, unless skipping.
                    if (!this.xpBar.IsPaused() || this.m_skip)
                    {
                        // Speed grows with time: the step is (time*10+3) units per 1/60 s, for
                        // example 3 at release and 8 once time reaches 0.5, which takes 0.125 s
                        // when not skipping.
                        this.m_insightParticles[i].time += Time.unscaledDeltaTime * (m_skip ? 20 : 4);
                        this.m_insightParticles[i].particle.localPosition = Vector3.MoveTowards(
                            this.m_insightParticles[i].particle.localPosition,
                            this.xpBar.GetGlowEdgePosition(m_skip ? m_insightParticles[i].skipPercent : -1),
                            (this.m_insightParticles[i].time * 10f + 3f) * 60f * Time.unscaledDeltaTime);
                        // Arrival within about 1.41 units (squared distance under 2) snaps the
                        // gem, shows its first child and grows the bar once per gem; skipped gems
                        // do not call Grow.
                        if (Vector3.SqrMagnitude(this.m_insightParticles[i].particle.localPosition - this.xpBar.GetGlowEdgePosition(m_skip ? m_insightParticles[i].skipPercent : -1)) < 2f)
                        {
                            this.m_insightParticles[i].particle.localPosition = this.xpBar.GetGlowEdgePosition(m_skip ? m_insightParticles[i].skipPercent : -1);
                            this.m_insightParticles[i].particle.GetChild(0).gameObject.SetActive(true);
                            this.m_insightParticles[i].state = InsightXpGems.InsightParticle.InsightParticleState.DepositedAnim;
                            this.m_insightParticles[i].time = 0f;
                            if (!m_skip)
                                this.xpBar.Grow();
                        }
                    }
                }
                if (this.m_insightParticles[i].state == InsightXpGems.InsightParticle.InsightParticleState.DepositedAnim)
                {
                    this.m_insightParticles[i].time += Time.unscaledDeltaTime;
                    // Holds the arrival effect for 0.2 s, then hides the gem's Image; the object
                    // itself lives until Finished.
                    if (this.m_insightParticles[i].time > 0.2f || m_skip)
                    {
                        this.m_insightParticles[i].particle.GetComponent<Image>().enabled = false;
                        this.m_insightParticles[i].state = InsightXpGems.InsightParticle.InsightParticleState.Deposited;
                    }
                }
                // Relies on the enum's declaration order, so this covers only WaitingToDeposit and
                // Depositing here.
                if (this.m_insightParticles[i].state < InsightXpGems.InsightParticle.InsightParticleState.DepositedAnim)
                {
                    if (!this.xpBar.IsPaused() || this.m_skip)
                    {
                        float perlinStrength = 1f;
                        if (this.m_insightParticles[i].state == InsightXpGems.InsightParticle.InsightParticleState.Depositing)
                        {
                            // Jitter fades over the first 0.2 of a depositing gem's timer;
                            // perlinStrength multiplies only the vertical term.
                            perlinStrength -= this.m_insightParticles[i].time * 5f;
                            perlinStrength = Mathf.Clamp01(perlinStrength);
                        }
                        this.m_insightParticles[i].particle.localPosition += Vector3.right * (Mathf.PerlinNoise(Time.unscaledTime + i * 0.13f, i * 0.03f) - 0.5f) * 20 + Vector3.up * (Mathf.PerlinNoise(Time.unscaledTime + i * 0.17f, i * 0.07f) - 0.5f) * 20 * perlinStrength;
                    }
                }
                if (this.m_insightParticles[i].state != InsightXpGems.InsightParticle.InsightParticleState.Deposited)
                {
                    isDone = false;
                }
            }
            if (isDone)
            {
                this.SetState(InsightXpGems.InsightGemsManageState.Finished);
                // Destroys every gem object before the list is cleared, so a following Emit starts
                // from an empty list.
                while (this.m_insightParticles.Count > 0)
                {
                    UnityEngine.Object.Destroy(this.m_insightParticles[0].particle.gameObject);
                    this.m_insightParticles.RemoveAt(0);
                }
                this.m_insightParticles.Clear();
                
            }
        }
        if (this.m_state == InsightXpGems.InsightGemsManageState.Finished)
        {
            IsDone();
        }
    }

    private enum InsightGemsManageState
    {
        Waiting,
        Spawning,
        Awarding,
        PausedForLevelUp,
        Finished
    }

    public struct UnlockPair
    {
        public UnlockPair(string d, byte l, byte i)
        {
            this.description = d;
            this.level = l;
            this.id = i;
        }

        public string description;
        public byte level;
        public byte id;
    }

    public class InsightParticle
    {
        /// <summary>
        /// Order matters: Update compares states with &lt; DepositedAnim.
        /// </summary>
        public enum InsightParticleState
        {
            Spawning,
            WaitingToDeposit,
            Depositing,
            DepositedAnim,
            Deposited
        }

        public Transform particle;
        /// <summary>
        /// Per-state timer, reset to 0 on each transition in Awarding; Spawning seeds it with the
        /// stagger.
        /// </summary>
        public float time;
        public float xMult;
        public InsightXpGems.InsightParticle.InsightParticleState state;
        public Vector3 startPos;
        public Vector3 waitPos;
        public ParticleSystem particles;
        public float skipPercent;
    }
}
