/// <summary>
/// Result of one beam or post check: stress ratios (SSIx, SSIy and their sum SSIt), the governing
/// load Wy, the deflection limit Alimit against the deflection AuDl (cm), Ise1, the reaction (kg),
/// the verdict text ("CHECKS", "FAIL" or "DEFLECTS") and the wind speed the section carries (km/h).
/// </summary>
public class LoadResultModel {
    public LoadResultModel() {
    }

    public LoadResultModel(float ssix, float ssiy, float ssit, float wy, float alimit, float audl, float ise1, float react, string check, float velViento) {
        SSIx = ssix;
        SSIy = ssiy;
        SSIt = ssit;
        Wy = wy;
        Alimit = alimit;
        AuDl = audl;
        Ise1 = ise1;
        React = react;
        Check = check;
        VelViento = velViento;
    }

    public float SSIx { get; set; }
    public float SSIy { get; set; }
    public float SSIt { get; set; }
    public float Wy { get; set; }
    public float Alimit { get; set; }
    public float AuDl { get; set; }
    public float Ise1 { get; set; }
    public float React { get; set; }
    public string Check { get; set; }
    public float VelViento { get; set; }
}
