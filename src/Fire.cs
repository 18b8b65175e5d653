/*
 * Emits a burst of fire particles on Fire/Emit, at most once per 2 real-time seconds, and
 * announces it over the Fire domain. After an emit, particles are cleared at half of
 * emitFinishMsgTime (0.6 s), and EmitDidEnd follows at the full 1.2 s.
 */
using UnityEngine;

public class Fire : GameScript 
{
	public ParticleEmitter fireEmitter;

	private float emitFinishMsgTime;
	
	/// <summary>
	/// Starts at negative infinity so the first request passes the 2-second check.
	/// </summary>
	private float lastEmit = float.NegativeInfinity;

    private void Start()
    {
        base.Start();

		this.emitFinishMsgTime = 1.2f;

        this.Subscribe("Fire", "Emit", this.FireStart);
    }
	
	private void EmitFinished()
	{
        this.SendMessage("Fire", "EmitDidEnd");
	}

	private void KillParticles()
	{
		this.fireEmitter.ClearParticles();
	}

    private void FireStart()
    {
        if (Time.realtimeSinceStartup > this.lastEmit + 2f)
        {
            this.SendMessage("Fire", "EmitDidStart");
            this.SendMessage("Fire", "EmitDidStart2");

            this.fireEmitter.Emit();
            this.lastEmit = Time.realtimeSinceStartup;
            Timer.Add(this.emitFinishMsgTime / 2, KillParticles);
            Timer.Add(this.emitFinishMsgTime, EmitFinished);
        }
    }
}
