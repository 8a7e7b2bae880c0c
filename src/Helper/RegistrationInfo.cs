/*
 * Holds one registration record as plain settable properties, and is marked serializable so it can
 * be written out as a whole. Clone returns a new instance that copies the name, code, limits,
 * time, type, character set and customization flag, but not IsCurrent or IsEffective, which start
 * as false in the copy. Strings are shared by reference and DateTime is a value, so the copy can
 * be changed without touching the original.
 */
using System;

//用于存储注册信息
namespace iAnyGo.Helper
{
    [Serializable]
    public class RegistrationInfo : ICloneable
    {
        /// <summary>
        /// With the runtime's serializer, these private fields are what gets stored, so renaming or
        /// removing one changes the stored form.
        /// </summary>
        private String registrationName;
        private String registrationCode;
        private int registrationLimitTime;
        private int registrationLimitNumber;
        private DateTime registrationTime;
        private String registrationType;
        private String charSet;
        private bool isCurrent;                     //是否当前正在注册
        private bool isEffective;                   //是否还可注册

        public String RegistrationName
        {
            get { return registrationName; }
            set { registrationName = value; }
        }
        public String RegistrationCode
        {
            get { return registrationCode; }
            set { registrationCode = value; }
        }
        public int RegistrationLimitTime
        {
            get { return registrationLimitTime; }
            set { registrationLimitTime = value; }
        }
        public int RegistrationLimitNumber
        {
            get { return registrationLimitNumber; }
            set { registrationLimitNumber = value; }
        }
        public DateTime RegistrationTime
        {
            get { return registrationTime; }
            set { registrationTime = value; }
        }
        public String RegistrationType
        {
            get { return registrationType; }
            set { registrationType = value; }
        }
        public String CharSet
        {
            get { return charSet; }
            set { charSet = value; }
        }
        public bool IsCurrent
        {
            get { return isCurrent; }
            set { isCurrent = value; }
        }
        public bool IsEffective
        {
            get { return isEffective; }
            set { isEffective = value; }
        }
        /// <summary>
        /// This is the only field with an explicit initializer; a new record is not a customization
        /// until it is set, and Clone carries it over.
        /// </summary>
        private bool isCustomization=false;
        public bool IsCustomization
        {
            get { return isCustomization; }
            set { isCustomization = value; }
        }

        /// <summary>
        /// The object initializer goes through the property setters, which only assign the fields,
        /// so the copy matches field for field except for the two flags left out.
        /// </summary>
        public object Clone()
        {
            RegistrationInfo newOne = new RegistrationInfo
            {
                CharSet = this.CharSet,
                RegistrationType = this.RegistrationType,
                RegistrationCode = this.RegistrationCode,
                RegistrationLimitNumber = this.RegistrationLimitNumber,
                RegistrationLimitTime = this.RegistrationLimitTime,
                RegistrationName = this.RegistrationName,
                RegistrationTime = this.RegistrationTime,
                IsCustomization = this.IsCustomization
            };
            return newOne;
        }
    }
}
