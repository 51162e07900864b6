/*
 * Keeps an agent's stamina, long stamina and balance, each starting at 1, and regenerates them
 * once per frame. UpdateStamina receives the elapsed time and passes it to
 * CalculateStaminaIncrease, which spends it across a danger band, a warning band and a normal
 * band, each with its own rates. DrainStaminaCheck and DrainBalance lower the values and can push
 * them to the agent's player through SendToPlayer; on the client, Override takes them in. A
 * stamina drain records World.Time, and stamina is not refilled for StaminaDrainCooldown seconds
 * afterwards, while balance keeps recovering.
 */
using System;
using BelroTo.Sdk.Internals;

namespace BelroTo.Mod;

internal class AgentStamina
{
    /// <summary>
    /// Thresholds shared by State and the refill bands: above 0.4 is normal, above 0.1 is warning,
    /// and 0.1 or below is danger.
    /// </summary>
    public const float StaminaDanger = 0.1f;
    public const float StaminaWarning = 0.4f;

    public const float StaminaDangerIncrease = 0.15f;
    public const float StaminaWarningIncrease = 0.1f;
    public const float StaminaIncrease = 0.05f;

    public const float BalanceDangerIncrease = 0.15f;
    public const float BalanceWarningIncrease = 0.3f;
    public const float BalanceIncrease = 0.5f;

    /// <summary>
    /// These rates are negative in the two lower bands, so long stamina falls while stamina is
    /// below the warning level and only recovers in the normal band.
    /// </summary>
    public const float LongStaminaDangerIncrease = -0.01f;
    public const float LongStaminaWarningIncrease = -0.005f;
    public const float LongStaminaIncrease = 0.005f;

    // time in seconds after an agent drained stamina during which stamina is not refilled
    public const double StaminaDrainCooldown = 1;

    private readonly Agent _agent;
    private readonly HumanAgentData _data;

    private float _stamina;
    private float _longStamina;
    private float _balance;

    private bool _forceWalk;

    /// <summary>
    /// World.Time of the last drain or overridden stamina change; the cooldown check in
    /// CalculateStaminaIncrease measures from it.
    /// </summary>
    private double _lastStaminaDrain;

    public float Stamina => _stamina;
    public float LongStamina => _longStamina;
    public float Balance => _balance;

    public AgentStamina(Agent agent, HumanAgentData data)
    {
        _agent = agent;
        _data = data;
        _stamina = 1;
        _longStamina = 1;
        _balance = 1;
    }

    public StaminaState State
    {
        get
        {
            if (_stamina > StaminaWarning)
                return StaminaState.Normal;
            if (_stamina > StaminaDanger)
                return StaminaState.Warning;
            return StaminaState.Danger;
        }
    }

    /// <summary>
    /// Forced walking latches once stamina falls below 0.1 and releases only above 0.13, so it
    /// cannot flicker at the threshold; while latched, the Walk flag is set again every frame.
    /// </summary>
    public void UpdateStamina(float time)
    {
        CalculateStaminaIncrease(time);

        if (_stamina < StaminaDanger)
            _forceWalk = true;
        // A depleting drain can leave stamina negative; this clamp brings it back to 0.
        if (_stamina < 0)
            _stamina = 0;

        if (_forceWalk)
        {
            _agent.Get<HumanAgentData>().ControlFlags |= AgentControlFlags.Walk;
            if (_stamina > 0.13f)
                _forceWalk = false;
        }
    }

    /// <summary>
    /// True when the stamina left covers the loss. Deplete takes the loss even when it does not
    /// (UpdateStamina clamps at 0); a drain restarts the refill cooldown.
    /// </summary>
    public bool DrainStaminaCheck(float loss, bool deplete = true, bool sync = false)
    {
        var enough = _stamina >= loss;
        if (enough || deplete)
        {
            // With deplete set, this can take stamina below zero; UpdateStamina clamps it later.
            _stamina -= loss;
            _lastStaminaDrain = World.Time;
            if (sync)
                SendToPlayer();
        }
        return enough;
    }

    /// <summary>
    /// Balance never drops below minValue by a drain, e.g. 0.5 lost with minimum 0.5 from full
    /// leaves 0.5.
    /// </summary>
    public void DrainBalance(float loss, float minValue = 0, bool sync = true)
    {
        _balance = Math.Max(minValue, _balance - loss);
        if (sync)
            SendToPlayer();
    }

    /// <summary>
    /// The server tells the agent's own player, whose client takes the values through Override.
    /// </summary>
    private void SendToPlayer()
    {
        if (Sdk.Internals.Network.Network.IsServer && _agent.Player != null)
            BelroTo.Game.LogicStamina?.SendStaminaLossMessage.SendToClient(_agent.Player, _balance, _stamina, _longStamina);
    }

    /// <summary>
    /// Example outside cooldown with stamina 0.05 and time 1: the danger band uses (0.1-0.05)/0.15
    /// ≈ 0.333 s and raises stamina to 0.1; the remaining 0.667 s fall into the warning band and
    /// add 0.0667, giving about 0.167.
    /// </summary>
    private void CalculateStaminaIncrease(float time)
    {
        var inCooldown = World.Time - _lastStaminaDrain < StaminaDrainCooldown;
        var balanceModifier = _agent.Get<HumanAgentData>().Combat.SpecificCombat.BalanceRestoringModifier();
            
        if (_stamina < StaminaDanger)
        {
            // During cooldown the whole time is spent in the first band that applies, so balance
            // and long stamina still change at that band's rates while stamina stays put.
            var max = inCooldown ? time : (StaminaDanger - _stamina) / StaminaDangerIncrease;
            var spent = time < max ? time : max;

            if (!inCooldown)
                _stamina += StaminaDangerIncrease * spent;
            _balance = Math.Min(1, _balance + (BalanceDangerIncrease * spent * balanceModifier));
            _longStamina = Math.Max(0, _longStamina + LongStaminaDangerIncrease * spent);

            time -= spent;
        }

        if (time <= 0)
            return;

        if (_stamina < StaminaWarning)
        {
            var max = inCooldown ? time : (StaminaWarning - _stamina) / StaminaWarningIncrease;
            var spent = time < max ? time : max;

            if (!inCooldown)
                _stamina += StaminaWarningIncrease * spent;
            _balance = Math.Min(1, _balance + (BalanceWarningIncrease * spent * balanceModifier));
            _longStamina = Math.Max(0, _longStamina + LongStaminaWarningIncrease * spent);

            time -= spent;
        }

        if (time <= 0)
            return;

        if (!inCooldown)
        {
            _stamina = Math.Min(1, _stamina + StaminaIncrease * time);
            _longStamina = Math.Min(1, _longStamina + LongStaminaIncrease * time);
        }
        _balance = Math.Min(1, _balance + (BalanceIncrease * time * balanceModifier));
    }

    /// <summary>
    /// A stamina change of at least 0.001 is treated as a drain, which restarts the cooldown so the
    /// client's own per-frame update does not refill over the server's value.
    /// </summary>
    public void Override(float balance, float stamina, float longStamina)
    {
        if (Math.Abs(_stamina - stamina) >= 0.001f)
            _lastStaminaDrain = World.Time;
        _balance = balance;
        _stamina = stamina;
        _longStamina = longStamina;
    }
}
