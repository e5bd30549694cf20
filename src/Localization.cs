/*
 * Holds the user-facing strings in two key-to-text tables and copies one of them into the
 * application-wide resources at startup. The rest of the code then reads text by key through Get,
 * optionally filling numbered placeholders. Apply must run once a WPF Application exists and
 * before any Get call, because Get reads only from those resources. Callers refer to keys only and
 * never branch on language.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows;

namespace UpdaterPDF;

/// <summary>
/// Applies Korean resources for Korean Windows language settings and uses
/// English resources for all other languages.
/// </summary>
internal static class Localization
{
    /// <summary>
    /// Writes every entry of the chosen table into Application.Current.Resources, so it needs a
    /// live Application; App calls it right after base.OnStartup. Resources at application level
    /// can be found by resource lookup from any window as well as through Get. The language is
    /// fixed at the moment of the call: a later change to CurrentUICulture has no effect unless
    /// Apply runs again.
    /// </summary>
    public static void Apply()
    {
        // TwoLetterISOLanguageName reduces a full culture to its language, so "ko-KR" and plain
        // "ko" both pick the Korean table. Every other result, including "iv" for the invariant
        // culture, falls through to English. The choice follows the UI culture, which is the
        // display language rather than the regional format settings.
        var dictionary = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ko"
            ? Korean
            : English;

        foreach (var item in dictionary)
        {
            // The indexer assignment overwrites a key that is already present instead of throwing,
            // so running Apply a second time replaces the values in place. A key that the chosen
            // table lacks keeps whatever value it already had and is not removed.
            Application.Current.Resources[item.Key] = item.Value;
        }
    }

    /// <summary>
    /// Looks up a localized template and, when arguments are passed, formats it. For example,
    /// Get("PageInfo", 2, 5) gives "2 / 5 pages" in English, and Get("Saved", "report.pdf") gives
    /// "Saved: report.pdf". A template that refers to more arguments than are supplied, such as
    /// PageInfo with a single argument, makes string.Format throw a FormatException.
    /// </summary>
    public static string Get(string key, params object[] args)
    {
        // A missing key, or a resource that is not a string, yields the key name itself. So before
        // Apply has run, or after a typo, the screen shows text like "EnterCredentials" instead of
        // throwing.
        var value = Application.Current.Resources[key] as string ?? key;
        // Strings requested without arguments are returned untouched, so braces in them are not
        // parsed and need no escaping. Numbers filled into templates are formatted by
        // CurrentCulture, which is the regional setting, while the wording comes from the UI
        // language chosen in Apply. The two cultures can therefore differ on one machine.
        return args.Length == 0
            ? value
            : string.Format(CultureInfo.CurrentCulture, value, args);
    }

    /// <summary>
    /// Templates that take arguments use positional placeholders: Saved, DeleteQuestion, PageLabel,
    /// PreviewError, InvalidNumber, RegisteredPc and OfflineDays take {0}, and PageInfo takes {0}
    /// and {1}. Callers must pass that many arguments in both languages. PdfFilter follows the
    /// file-dialog filter format, a description and a pattern separated by '|', so the pipe must
    /// stay. The limits written in these texts (font size 4 to 200, user IDs of 4 to 30 characters,
    /// passwords of at least 10, 14-day trial, 3 devices, 7 offline days) are only wording; nothing
    /// here enforces them.
    /// </summary>
    private static readonly Dictionary<string, string> English = new()
    {
        ["WindowTitle"] = "UpdaterPDF - Simple PDF Editor",
        ["NewDocument"] = "New document", ["Open"] = "Open", ["Save"] = "Save", ["SaveAs"] = "Save as",
        ["Undo"] = "Undo", ["Ready"] = "Ready", ["NoPages"] = "No pages", ["Pages"] = "Pages", ["Add"] = "+ Add",
        ["Delete"] = "Delete", ["Rotate"] = "Rotate 90°", ["Duplicate"] = "Duplicate",
        ["OpenOrCreate"] = "Open a PDF or create a new document.", ["TextSection"] = "Add text / Replace sentence",
        ["ReplaceHelp"] = "To replace a sentence, drag over its area in the preview.", ["NewText"] = "New text", ["DefaultText"] = "New text",
        ["XPosition"] = "X position (pt)", ["YPosition"] = "Y position (pt)", ["FontSize"] = "Font size (pt)",
        ["AddText"] = "Add text", ["ReplaceText"] = "Cover selection and insert text",
        ["RectangleSection"] = "Add rectangle", ["WidthHeight"] = "Width × height (pt)", ["AddRectangle"] = "Add blue rectangle",
        ["SecuritySection"] = "Save security", ["UsePassword"] = "Require a password to open the saved PDF",
        ["OpenPassword"] = "File open password", ["Help"] = "Usage",
        ["UsageText"] = "The origin is the top-left of the page. 72 pt is about 2.54 cm. Sentence replacement covers the selected area in white and adds new text.",
        ["PdfFilter"] = "PDF files (*.pdf)|*.pdf", ["OpenPdf"] = "Open PDF", ["SavePdf"] = "Save PDF", ["DefaultFileName"] = "New document.pdf",
        ["Created"] = "Created a new PDF document.", ["CreateFailed"] = "Could not create a new document.",
        ["Opened"] = "Opened the PDF.", ["OpenFailed"] = "Could not open the PDF. Check whether the file is encrypted or damaged.",
        ["OpenFirst"] = "Open a PDF or create a new document first.", ["Saved"] = "Saved: {0}", ["SaveFailed"] = "Could not save the PDF.",
        ["BlankAdded"] = "Added a blank page.", ["DeleteQuestion"] = "Delete page {0}?", ["DeleteTitle"] = "Delete page",
        ["PageDeleted"] = "Deleted the page.", ["PageRotated"] = "Rotated the page 90° clockwise.", ["PageDuplicated"] = "Duplicated the page.",
        ["EnterText"] = "Enter the text to add.", ["FontRange"] = "Enter a font size from 4 to 200.", ["TextAdded"] = "Added text to the page.",
        ["PositiveSize"] = "Width and height must be greater than zero.", ["RectangleAdded"] = "Added a rectangle to the page.",
        ["SelectArea"] = "Drag over the sentence area in the center preview.", ["EnterReplacement"] = "Enter the replacement sentence.",
        ["SentenceReplaced"] = "Replaced the sentence in the selected area.", ["AreaSelected"] = "Selected the sentence area to replace.",
        ["AreaTooSmall"] = "The area is too small. Drag again.", ["EditFailed"] = "Could not apply the edit.",
        ["NothingToUndo"] = "There are no edits to undo.", ["UndoDone"] = "Undid the last edit.", ["UndoFailed"] = "Undo failed.",
        ["PageLabel"] = "{0} page", ["PageInfo"] = "{0} / {1} pages", ["Rendering"] = "Rendering page preview...",
        ["PreviewError"] = "Preview error: {0}", ["InvalidNumber"] = "Enter {0} as a number greater than or equal to zero.",
        ["InputCheck"] = "Check input", ["PdfNotCreated"] = "The PDF file was not created.", ["NoPdfToSave"] = "There is no PDF to save.",
        ["EnterPassword"] = "Enter a file open password.", ["DiscardMessage"] = "There are unsaved changes. Continuing will discard them.",
        ["DiscardTitle"] = "Confirm changes", ["NewDocumentName"] = "New document",

        ["LoginTitle"] = "UpdaterPDF Login", ["LoginSubtitle"] = "Sign in with your website account to verify your license.",
        ["RegisterTrial"] = "Create account (14-day free trial)", ["UserId"] = "User ID", ["Password"] = "Password",
        ["RegisteredPc"] = "Registered PC: {0} (up to 3 devices per account)",
        ["DpapiNotice"] = "Login information is encrypted with Windows DPAPI and stored for the current Windows user on this PC.",
        ["LoginAndVerify"] = "Sign in and verify license", ["CheckingLicense"] = "Checking your account and license...",
        ["RegistrationDone"] = "Registration and the 14-day trial are complete. Enter your password to sign in.",

        ["LicenseTitle"] = "UpdaterPDF License", ["RegistrationTitle"] = "Create UpdaterPDF Account", ["RegistrationHeading"] = "Create account",
        ["TrialStarts"] = "A 14-day trial for all programs starts immediately.", ["UserIdHelp"] = "Use 4–30 letters, numbers, or underscores.",
        ["ConfirmPassword"] = "Confirm password", ["PasswordHelp"] = "The password must be at least 10 characters.", ["Name"] = "Name", ["Email"] = "Email",
        ["PrivacyConsent"] = "I agree to the collection and use of personal information for account creation and license management.",
        ["ViewPrivacy"] = "View privacy policy", ["RegisterStart"] = "Create account and start UpdaterPDF", ["Cancel"] = "Cancel",
        ["Registering"] = "Creating your account and free-trial license...", ["InvalidUserId"] = "Enter a user ID of 4–30 letters, numbers, or underscores.",
        ["PasswordTooShort"] = "The password must be at least 10 characters.", ["PasswordMismatch"] = "The passwords do not match.",
        ["EnterName"] = "Enter your name.", ["InvalidEmail"] = "Enter a valid email address.",
        ["PrivacyRequired"] = "You must agree to the privacy policy.", ["RegisterCheck"] = "Check your registration information.",

        ["InvalidServerResponse"] = "The authentication server returned an invalid response.",
        ["ServerUnavailable"] = "Cannot connect to the authentication server. Check your internet connection.",
        ["ServerTimeout"] = "The authentication server timed out.", ["RegisterError"] = "An error occurred during registration.",

        ["EnterCredentials"] = "Enter your user ID and password.", ["TooManyLogins"] = "Too many login attempts. Try again later.",
        ["InvalidLoginOrLicense"] = "Check your user ID, password, or license.", ["LoginError"] = "An error occurred while signing in.",
        ["ComputerMismatch"] = "The saved login belongs to a different PC name.", ["LoginAgain"] = "Sign in again to enable automatic login.",
        ["ClockRollback"] = "The PC clock was moved backward. Connect to the internet and sign in again.",
        ["OfflineDays"] = "Offline mode. You can use the program for {0} more day(s) without an online check.",
        ["OfflineExpired"] = "More than 7 days have passed since online verification, or the license has expired. Connect to the internet.",
        ["SessionExpired"] = "The saved login session has expired.", ["LicenseExpired"] = "The login or license has expired.",
        ["LicenseInactive"] = "The license is inactive.",

        ["TrialLicense"] = "14-day free trial", ["GenericLicense"] = "License", ["NoExpiry"] = "No expiration", ["Offline"] = "Offline",
        ["StartupFailed"] = "UpdaterPDF could not start.", ["OfflineTitle"] = "UpdaterPDF Offline Mode"
    };

    /// <summary>
    /// Must carry the same keys as the English table; a key missing here shows up as its own name
    /// on Korean systems through Get's fallback. Placeholders are positional, so a translation may
    /// move {0} wherever the grammar needs it, as DeleteQuestion does, but it must keep the same
    /// placeholder numbers as its English counterpart. In PdfFilter only the description before the
    /// pipe is translated, and the "*.pdf" pattern stays the same.
    /// </summary>
    private static readonly Dictionary<string, string> Korean = new()
    {
        ["WindowTitle"] = "UpdaterPDF - 간단한 PDF 편집기",
        ["NewDocument"] = "새 문서", ["Open"] = "열기", ["Save"] = "저장", ["SaveAs"] = "다른 이름으로 저장", ["Undo"] = "실행 취소",
        ["Ready"] = "준비", ["NoPages"] = "페이지 없음", ["Pages"] = "페이지", ["Add"] = "+ 추가", ["Delete"] = "삭제",
        ["Rotate"] = "90° 회전", ["Duplicate"] = "복제", ["OpenOrCreate"] = "PDF를 열거나 새 문서를 만드세요.", ["TextSection"] = "텍스트 추가 / 문장 교체",
        ["ReplaceHelp"] = "문장 교체는 미리보기에서 기존 문장 영역을 드래그하여 선택합니다.", ["NewText"] = "새 텍스트", ["DefaultText"] = "새 텍스트",
        ["XPosition"] = "X 위치 (pt)", ["YPosition"] = "Y 위치 (pt)", ["FontSize"] = "글자 크기 (pt)", ["AddText"] = "텍스트 추가",
        ["ReplaceText"] = "선택 영역 가리고 문장 넣기", ["RectangleSection"] = "사각형 추가", ["WidthHeight"] = "너비 × 높이 (pt)",
        ["AddRectangle"] = "파란 사각형 추가", ["SecuritySection"] = "저장 보안", ["UsePassword"] = "저장할 PDF에 열기 암호 설정",
        ["OpenPassword"] = "파일 열기 암호", ["Help"] = "사용 안내",
        ["UsageText"] = "좌표 원점은 페이지 왼쪽 위입니다. 72pt는 약 2.54cm입니다. 문장 교체는 선택 영역을 흰색으로 가린 뒤 새 글자를 추가합니다.",
        ["PdfFilter"] = "PDF 파일 (*.pdf)|*.pdf", ["OpenPdf"] = "PDF 열기", ["SavePdf"] = "PDF 저장", ["DefaultFileName"] = "새 문서.pdf",
        ["Created"] = "새 PDF 문서를 만들었습니다.", ["CreateFailed"] = "새 문서를 만들 수 없습니다.", ["Opened"] = "PDF를 열었습니다.",
        ["OpenFailed"] = "PDF를 열 수 없습니다. 암호화되었거나 손상된 파일인지 확인하세요.", ["OpenFirst"] = "먼저 PDF를 열거나 새 문서를 만드세요.",
        ["Saved"] = "저장됨: {0}", ["SaveFailed"] = "PDF를 저장할 수 없습니다.", ["BlankAdded"] = "빈 페이지를 추가했습니다.",
        ["DeleteQuestion"] = "{0}페이지를 삭제할까요?", ["DeleteTitle"] = "페이지 삭제", ["PageDeleted"] = "페이지를 삭제했습니다.",
        ["PageRotated"] = "페이지를 오른쪽으로 90° 회전했습니다.", ["PageDuplicated"] = "페이지를 복제했습니다.", ["EnterText"] = "추가할 텍스트를 입력하세요.",
        ["FontRange"] = "글자 크기는 4~200 사이로 입력하세요.", ["TextAdded"] = "페이지에 텍스트를 추가했습니다.",
        ["PositiveSize"] = "너비와 높이는 0보다 커야 합니다.", ["RectangleAdded"] = "페이지에 사각형을 추가했습니다.",
        ["SelectArea"] = "가운데 미리보기에서 바꿀 문장 영역을 마우스로 드래그하세요.", ["EnterReplacement"] = "교체할 새 문장을 입력하세요.",
        ["SentenceReplaced"] = "선택 영역의 문장을 교체했습니다.", ["AreaSelected"] = "교체할 문장 영역을 선택했습니다.",
        ["AreaTooSmall"] = "영역이 너무 작습니다. 다시 드래그하세요.", ["EditFailed"] = "편집 내용을 적용할 수 없습니다.",
        ["NothingToUndo"] = "실행 취소할 편집이 없습니다.", ["UndoDone"] = "마지막 편집을 취소했습니다.", ["UndoFailed"] = "실행 취소에 실패했습니다.",
        ["PageLabel"] = "{0} 페이지", ["PageInfo"] = "{0} / {1} 페이지", ["Rendering"] = "페이지 미리보기를 만드는 중...",
        ["PreviewError"] = "미리보기 오류: {0}", ["InvalidNumber"] = "{0} 값을 0 이상의 숫자로 입력하세요.", ["InputCheck"] = "입력 확인",
        ["PdfNotCreated"] = "PDF 파일이 생성되지 않았습니다.", ["NoPdfToSave"] = "저장할 PDF가 없습니다.", ["EnterPassword"] = "파일 열기 암호를 입력하세요.",
        ["DiscardMessage"] = "저장하지 않은 변경 내용이 있습니다. 계속하면 변경 내용이 사라집니다.", ["DiscardTitle"] = "변경 내용 확인",
        ["NewDocumentName"] = "새 문서",

        ["LoginTitle"] = "UpdaterPDF 로그인", ["LoginSubtitle"] = "홈페이지 계정으로 로그인하여 라이선스를 확인합니다.",
        ["RegisterTrial"] = "신규 회원가입 (14일 무료체험)", ["UserId"] = "아이디", ["Password"] = "비밀번호",
        ["RegisteredPc"] = "등록 PC: {0} (계정당 최대 3대)",
        ["DpapiNotice"] = "로그인 정보는 Windows DPAPI로 암호화되어 이 PC의 현재 Windows 사용자 영역에 저장됩니다.",
        ["LoginAndVerify"] = "로그인 및 라이선스 확인", ["CheckingLicense"] = "계정과 라이선스를 확인하고 있습니다.",
        ["RegistrationDone"] = "회원가입과 14일 무료체험 등록이 완료되었습니다. 비밀번호를 입력해 로그인하세요.",

        ["LicenseTitle"] = "UpdaterPDF 라이선스", ["RegistrationTitle"] = "UpdaterPDF 신규 회원가입", ["RegistrationHeading"] = "신규 회원가입",
        ["TrialStarts"] = "가입 즉시 모든 프로그램의 14일 무료체험이 시작됩니다.", ["UserIdHelp"] = "영문, 숫자, 밑줄을 사용하여 4~30자로 입력하세요.",
        ["ConfirmPassword"] = "비밀번호 확인", ["PasswordHelp"] = "비밀번호는 10자 이상이어야 합니다.", ["Name"] = "이름", ["Email"] = "이메일",
        ["PrivacyConsent"] = "계정 생성과 라이선스 관리를 위한 개인정보 수집·이용에 동의합니다.", ["ViewPrivacy"] = "개인정보처리방침 전문 보기",
        ["RegisterStart"] = "가입하고 UpdaterPDF 시작", ["Cancel"] = "취소", ["Registering"] = "회원가입과 무료체험 라이선스를 등록하고 있습니다.",
        ["InvalidUserId"] = "아이디는 영문, 숫자, 밑줄 4~30자로 입력하세요.", ["PasswordTooShort"] = "비밀번호는 10자 이상이어야 합니다.",
        ["PasswordMismatch"] = "비밀번호와 비밀번호 확인이 일치하지 않습니다.", ["EnterName"] = "이름을 입력하세요.",
        ["InvalidEmail"] = "올바른 이메일 주소를 입력하세요.", ["PrivacyRequired"] = "개인정보 수집·이용에 동의해야 가입할 수 있습니다.",
        ["RegisterCheck"] = "회원가입 정보를 확인하세요.",

        ["InvalidServerResponse"] = "인증 서버의 응답이 올바르지 않습니다.", ["ServerUnavailable"] = "인증 서버에 연결할 수 없습니다. 인터넷 연결을 확인하세요.",
        ["ServerTimeout"] = "인증 서버 응답 시간이 초과되었습니다.", ["RegisterError"] = "회원가입 처리 중 오류가 발생했습니다.",

        ["EnterCredentials"] = "아이디와 비밀번호를 입력하세요.", ["TooManyLogins"] = "로그인 시도가 너무 많습니다. 잠시 후 다시 시도하세요.",
        ["InvalidLoginOrLicense"] = "아이디, 비밀번호 또는 라이선스를 확인하세요.", ["LoginError"] = "로그인 처리 중 오류가 발생했습니다.",
        ["ComputerMismatch"] = "저장된 로그인 정보의 PC 이름이 현재 PC와 일치하지 않습니다.", ["LoginAgain"] = "자동 로그인을 설정하려면 다시 로그인해 주세요.",
        ["ClockRollback"] = "PC 시간이 이전으로 변경되었습니다. 인터넷에 연결한 뒤 다시 로그인하세요.",
        ["OfflineDays"] = "오프라인 모드입니다. 온라인 확인 없이 {0}일 더 사용할 수 있습니다.",
        ["OfflineExpired"] = "온라인 라이선스 확인 후 7일이 지났거나 라이선스가 만료되었습니다. 인터넷에 연결해 주세요.",
        ["SessionExpired"] = "저장된 로그인 세션이 만료되었습니다.", ["LicenseExpired"] = "로그인 또는 라이선스가 만료되었습니다.",
        ["LicenseInactive"] = "라이선스가 비활성화되었습니다.",

        ["TrialLicense"] = "14일 무료체험", ["GenericLicense"] = "사용 라이선스", ["NoExpiry"] = "기간 제한 없음", ["Offline"] = "오프라인",
        ["StartupFailed"] = "UpdaterPDF를 시작할 수 없습니다.", ["OfflineTitle"] = "UpdaterPDF 오프라인 모드"
    };
}
