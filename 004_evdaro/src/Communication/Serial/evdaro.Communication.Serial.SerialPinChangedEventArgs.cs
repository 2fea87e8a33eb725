namespace evdaro.Communication.Serial
{
}
