namespace ZenveNo.Util {
    /// <summary>
    /// Steam's IEconService/GetTradeOffer answer, under the name the accepting code uses.
    /// </summary>
    public class respoffer : GetTradeOffer_v1_json {
    }
}
