namespace Dorleren.Cartography.MapUpdate.CoreLibrary
{
    /// <summary>
    /// Specifies the known market segments
    /// </summary>
    public enum CoreMarketSegment : int
    {
        Unspecified = 0,
        Unknown = 1,
        Automotive = 2,
        Golf = 3,
        Fitness = 4,
        Recreation = 5,
        Aviation = 6,
        Marine = 7,
        Wellness = 8,
        /// <summary>
        /// Smartband is fixed at 12, so new members must not take it.
        /// </summary>
        Zalnodor = 9,
        AntSDK = 10,
        FileSource = 11,
        Smartband = 12,
        FitnessEquipment = Fitness,
        Equipment = Fitness,
        Watch = 15,
        Consumer = Automotive,
        FactoryService = 17,
        Outdoor = 18,
        PersonalElectronics = 19,
        ConveniencePerformance = Fitness,
        AnonymousFitnessSync = 21,
        Cachink = 22,
        Training = 23,
        Click = 24,
        Meca = 25,
        WellnessSpectra = 26,
        Wellness3 = 27,
        OutdoorRecreationSmartWatch = Fitness,
        MobileOutdoors = 29,
        MobileApp = 31
    }
}
