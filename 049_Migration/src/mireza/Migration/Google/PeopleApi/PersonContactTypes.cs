/*
 * Lists contact type values in lowercase camel case, covering phones, faxes, pagers and custom
 * entries.
 */
namespace mireza.Migration.Google.PeopleApi
{
  public enum PersonContactTypes
  {
    home,
    work,
    mobile,
    homeFax,
    workFax,
    otherFax,
    pager,
    workMobile,
    workPager,
    main,
    googleVoice,
    other,
    voipNumber,
    companyMain,
    car,
    assistant,
    callback,
    custom
  }
}
