// Pixelate: rastert beide Texturkoordinaten auf die Mitte ihres Blocks.
// PixelSize = Blockkante in Tausendsteln des Bildes (mindestens 1).
// Der Bytecode (.ps, ps_2_0) wird von make_shaders.py von Hand assembliert.
sampler2D Input : register(s0);
float PixelSize : register(c0);

float4 main(float2 uv : TEXCOORD) : COLOR
{
    float block = max(PixelSize, 1) / 1000;
    uv = (floor(uv / block) + 0.5) * block;
    return tex2D(Input, uv);
}
