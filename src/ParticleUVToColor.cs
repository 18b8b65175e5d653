/*
 * Stores in each particle's color which sprite-sheet cell it shows. Red and green hold the cell's
 * UV offset, blue holds the real-time clock, and alpha keeps the particle's own value. This runs
 * in OnRenderObject and writes the changed array back to the emitter.
 */
using UnityEngine;

class ParticleUVToColor : GameScript
{
    ParticleEmitter particleEmitter;
    Vector2 textureScale;

    void Start()
    {
        base.Start();

        particleEmitter = GetComponent<ParticleEmitter>();
        textureScale = GetComponent<ParticleRenderer>().sharedMaterial.mainTextureScale;
    }

    void OnRenderObject()
    {
        UpdateParticles();
    }

    public void UpdateParticles()
    {
        if (!particleEmitter) return;
        int index = 0;
        int row = 0;

        Particle[] particles = particleEmitter.particles;
        // With a texture scale of 0.25, there are 4 columns and 4 rows, so particle 5 gets column
        // 1 and row 1, which gives offsets 0.25 and 0.25.
        int columns = (int)(1.0f / textureScale.x);
        int rows = (int)(1.0f / textureScale.y);

        for (int i = 0; i < particles.Length; i++)
        {
            Color particleColor = particles[i].color;

            particles[i].color = new Color(index % columns * textureScale.x, 
                                            row % rows * textureScale.y,
                                            Time.realtimeSinceStartup,
                                            particleColor.a);

            index++;
            // row moves down one each time index completes a row. With 4 columns, particles
            // 0-3 are row 0 and 4-7 are row 1.
            row += (index % columns == 0) ? 1 : 0;
        }
        particleEmitter.particles = particles;
    }
}
